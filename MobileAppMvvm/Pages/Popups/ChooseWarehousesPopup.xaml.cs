/*
 * Lets the user pick a start and a destination warehouse from one shared list, preselected from a
 * document's values. Callers set the two handler properties; each button closes the popup first,
 * then invokes its handler, with OK passing both selections.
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
    public partial class ChooseWarehousesPopup : PopupPage
    {
        public EventHandler<Tuple<string, string>> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // Assigning the same delegate again returns early, so no change notification
                // fires.
                if (Equals(_onOkClicked, value))
                    return;
                _onOkClicked = value;
                OnPropertyChanged();
            }
        }

        public EventHandler OnCancelClicked
        {
            get => _onCancelClicked;
            set
            {
                if (Equals(_onCancelClicked, value))
                    return;
                _onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        public ChooseWarehousesPopup(List<string> warehouses, DocumentViewModel document)
        {
            InitializeComponent();
            StartWarehouse.ItemsSource = warehouses;
            DestinationWarehouse.ItemsSource = warehouses;
            // If no item equals the document's value, FirstOrDefault gives null and the picker
            // stays unselected.
            StartWarehouse.SelectedItem = StartWarehouse.Items.FirstOrDefault(x => x.Equals(document.WarehouseIn));
            DestinationWarehouse.SelectedItem = DestinationWarehouse.Items.FirstOrDefault(x => x.Equals(document.WarehouseOut));
        }

        private EventHandler<Tuple<string, string>> _onOkClicked;
        private EventHandler _onCancelClicked;

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // Runs only after the pop finishes; event args are null, so handlers must not read
            // them.
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // A tuple element is null when its picker has no selection.
            OnOkClicked?.Invoke(this, new Tuple<string, string>(StartWarehouse.SelectedItem?.ToString(), DestinationWarehouse.SelectedItem?.ToString()));
        }
    }
}
