/*
 * Lets the user pick a destination warehouse from the supplied list, preselecting the document's
 * WarehouseOut when it is in that list. Both buttons close the popup first and then call the
 * handler the caller assigned. The OK handler gets the chosen item as a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MobileAppMvvm.ViewModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChooseWarehousePopup : PopupPage
    {
        public ChooseWarehousePopup(List<string> warehouses, DocumentViewModel document)
        {
            InitializeComponent();
            DestinationWarehouse.ItemsSource = warehouses;
            // If no item equals WarehouseOut, FirstOrDefault gives null and nothing is
            // preselected.
            DestinationWarehouse.SelectedItem = DestinationWarehouse.Items
                .FirstOrDefault(x => x.Equals(document.WarehouseOut));
        }

        #region -- Public properties --

        private EventHandler<Tuple<string>> _onOkClicked;

        public EventHandler<Tuple<string>> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // Assigning the same handler again returns early, so no change notification is
                // raised.
                if (object.Equals(_onOkClicked, value))
                {
                    return;
                }

                _onOkClicked = value;
                OnPropertyChanged();
            }
        }

        private EventHandler _onCancelClicked;

        public EventHandler OnCancelClicked
        {
            get => _onCancelClicked;
            set
            {
                if (object.Equals(_onCancelClicked, value))
                {
                    return;
                }

                _onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region -- Overrides --

        /// <summary>
        /// Returning true marks the back press as handled, so the popup stays open and closes only
        /// through its buttons.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        #endregion

        #region -- Private helpers --

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // If nothing is selected, the tuple carries null.
            OnOkClicked?.Invoke(this, new Tuple<string>(DestinationWarehouse.SelectedItem?.ToString()));
        }

        #endregion
    }
}
