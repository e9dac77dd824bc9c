/*
 * Shows a popup with a title and a description control prefilled with a current value, which is
 * focused with all its text selected when the popup appears. The result goes back through two
 * callback properties that callers set. The OK button and the control's Completed event both close
 * the popup and then pass the text to OnOkClicked. The Cancel button and background taps invoke
 * OnCancelClicked, and unassigned callbacks are skipped.
 */
using System;
using System.ComponentModel;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DescriptionPopup : PopupPage
    {
        public EventHandler<string> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // Assigning the same delegate again returns early, so no property change is
                // raised.
                if (Equals(_onOkClicked, value))
                {
                    return;
                }

                _onOkClicked = value;
                OnPropertyChanged(nameof(OnOkClicked));
            }
        }

        private EventHandler<string> _onOkClicked;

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

        private EventHandler _onCancelClicked;

        public DescriptionPopup(string currentValue, string mainText)
        {
            InitializeComponent();

            Description.Text = currentValue;
            mainTitle.Text = mainText;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Description.Focus();
        }

        protected override bool OnBackgroundClicked()
        {
            // The cancel callback runs before the base handler decides whether the tap closes the
            // popup.
            OnCancelClicked?.Invoke(this, null);

            return base.OnBackgroundClicked();
        }

        async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The popup is removed before the callback receives the text.
            await PopupNavigation.PopAsync();
            OnOkClicked?.Invoke(this, Description.Text);
        }

        async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // The order is the reverse of OK: the callback runs while the popup is still open.
            OnCancelClicked?.Invoke(this, null);
            await PopupNavigation.PopAsync();
        }

        private void Description_OnFocused(object sender, FocusEventArgs e)
        {
            // The selection starting at 0 and spanning the whole text lets typing replace the old
            // value; null text only moves the cursor.
            Description.CursorPosition = 0;
            if (Description.Text != null)
                Description.SelectionLength = Description.Text.Length;
        }

        private async void Description_OnCompleted(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            OnOkClicked?.Invoke(this, Description.Text);
        }
    }
}
