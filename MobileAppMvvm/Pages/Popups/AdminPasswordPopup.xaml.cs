/*
 * Shows a password prompt as a popup. OK hands the Password field's text to the OnOkClicked
 * handler, Cancel calls OnCancelClicked, and either button then pops the top popup.
 */
using System;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdminPasswordPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        private EventHandler<string> onOkClicked;
        private EventHandler onCancelClicked;

        public AdminPasswordPopup()
        {
            InitializeComponent();
        }

        public EventHandler<string> OnOkClicked
        {
            get { return onOkClicked; }
            set
            {
                // Reassigning the same delegate returns early, so no property-changed notification
                // fires.
                if (Equals(onOkClicked, value))
                    return;

                onOkClicked = value;
                OnPropertyChanged();
            }
        }

        public EventHandler OnCancelClicked
        {
            get { return onCancelClicked; }
            set
            {
                if (Equals(onCancelClicked, value))
                    return;

                onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The handler runs before the pop. With no handler assigned, the popup still closes.
            OnOkClicked?.Invoke(this, Password.Text);

            await PopupNavigation.PopAsync();
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(this, null);

            await PopupNavigation.PopAsync();
        }
    }
}
