/*
 * Shows a popup whose picker lists the given delivery codes, preselects the first, and reports the
 * user's choice through two callback properties that callers set before showing it. Each button
 * first closes the top popup with animation, then invokes its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    /// <summary>
    /// Interaction logic for ChooseDeliveryCodePopup.xaml
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]    
    public partial class ChooseDeliveryCodePopup
    {      
        private EventHandler<string> _onOkClicked;
        private EventHandler _onCancelClicked;

        public ChooseDeliveryCodePopup(List<string> deliveryCode)
        {
            InitializeComponent();

            StartDeliveryCode.ItemsSource = deliveryCode;
            // With an empty list FirstOrDefault yields null, so nothing is selected and OK later
            // passes null.
            StartDeliveryCode.SelectedItem = StartDeliveryCode.Items.FirstOrDefault();
        }

        public EventHandler<string> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // An equal delegate is ignored, so reassigning the same handler raises no change
                // notification.
                if (Equals(_onOkClicked, value))
                {
                    return;
                }

                _onOkClicked = value;
                OnPropertyChanged(nameof(OnOkClicked));
            }
        }

        public EventHandler OnCancelClicked
        {
            get => _onCancelClicked;
            set
            {
                if (Equals(_onCancelClicked, value))
                {
                    return;
                }

                _onCancelClicked = value;
                OnPropertyChanged(nameof(OnCancelClicked));
            }
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // Runs only after the pop animation finishes, with null as the event args.
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync(true);
            // Passes the selected item's text, or null when nothing is selected.
            OnOkClicked?.Invoke(this, StartDeliveryCode.SelectedItem?.ToString());
        }
    }
}
