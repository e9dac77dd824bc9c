/*
 * Popup page that lists article stocks and reports the user's choice through two handler
 * properties the caller assigns. The constructor copies the given sequence into a list, stores it
 * in Items and binds it to the list view. Each button first closes the topmost popup, then invokes
 * its handler if one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonM.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StocksListPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private EventHandler<ArticleStock> _onOkClicked;
        public EventHandler<ArticleStock> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                if (Equals(_onOkClicked, value)) return;

                _onOkClicked = value;
                OnPropertyChanged(nameof(OnOkClicked));
            }
        }

        private EventHandler _onCancelClicked;
        public EventHandler OnCancelClicked
        {
            get => _onCancelClicked;
            set
            {
                if (Equals(_onCancelClicked, value)) return;

                _onCancelClicked = value;
                OnPropertyChanged(nameof(OnCancelClicked));
            }
        }

        private IEnumerable<ArticleStock> _items;
        public IEnumerable<ArticleStock> Items
        {
            get => _items;
            set
            {
                if (Equals(_items, value)) return;

                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public StocksListPopup(IEnumerable<ArticleStock> completionItem)
        {
            InitializeComponent();
            // ToList walks the sequence once, so the list view and the OK handler use the same
            // items; a null argument throws here.
            Items = completionItem.ToList();
            MyListView1.ItemsSource = Items;
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            // Cancel passes null as its event arguments.
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            // The value passed is always the first item of Items; an empty list throws here.
            OnOkClicked?.Invoke(this, Items.ToList()[0]);
        }
    }
}
