/*
 * Shows delivery stock entries in a popup list and reports the user's choice through two callback
 * properties. The constructor copies the given entries into a list and binds it to the list view.
 * Each handler first closes the top popup, then invokes a callback: OK reports the first entry, a
 * tapped row reports the entry at its index, and cancel or an empty list reports cancel with null
 * arguments. Callbacks that are not set are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonM.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryCodeListPopup : PopupPage
    {
        EventHandler<ArticleDeliveryStock> onOkClicked;
        /// <summary>
        /// Assigning the same delegate again is ignored and raises no change notification.
        /// </summary>
        public EventHandler<ArticleDeliveryStock> OnOkClicked

        {
            get { return onOkClicked; }
            set
            {
                if (object.Equals(onOkClicked, value))
                    return;
                onOkClicked = value;
                OnPropertyChanged("OnOkClicked");
            }
        }

        EventHandler onCancelClicked;
        public EventHandler OnCancelClicked
        {
            get { return onCancelClicked; }
            set
            {
                if (object.Equals(onCancelClicked, value))
                    return;
                onCancelClicked = value;
                OnPropertyChanged("OnCancelClicked");

            }
        }

        IEnumerable<ArticleDeliveryStock> items;
        public IEnumerable<ArticleDeliveryStock> Items
        {
            get { return items; }
            set
            {
                if (object.Equals(items, value))
                    return;
                items = value;
                OnPropertyChanged("Items");

            }
        }

        public DeliveryCodeListPopup(IEnumerable<ArticleDeliveryStock> deliveryCode )
        {
            InitializeComponent();
            // ToList takes a snapshot, so later changes to the caller's sequence do not reach the
            // list, and row indexes stay aligned with Items.
            Items = deliveryCode.ToList();
            MyListView.ItemsSource = Items;
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            // With no entries, OK falls back to the cancel callback.
            if (Items.Any())
            {
                OnOkClicked?.Invoke(this, Items.ToList()[0]);

            }
            else
            {
                OnCancelClicked?.Invoke(this, null);
            }
           
        }
        private async void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tap with no item leaves the popup open.
            if (e.Item == null)
                return;

            //This code will execute when an item was selected!
            var listView = (ListView)sender;

            listView.SelectedItem = e.Item; //Selected item is connected to the list
            await PopupNavigation.PopAsync();
            // ItemIndex is the tapped row's position, so tapping the third row passes Items' entry
            // at index 2.
            OnOkClicked?.Invoke(this, Items.ToList()[e.ItemIndex]);
        }
    }
}
