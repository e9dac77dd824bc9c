/*
 * Lets the user type a delivery code (location) or pick one from a nested list popup, and reports
 * the result back through the caller-assigned OnOkClicked and OnCancelClicked handlers. OK and the
 * entry's Completed event both close the popup, then pass either the picked ArticleDeliveryStock
 * or one built from the typed text. Cancel and background taps call OnCancelClicked with null. For
 * three proxy types the list button is shown only for PZ, PZV, PW and ZD documents.
 */
using System;
using System.Collections.Generic;
using CommonM.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPopup
    {
        private EventHandler<ArticleDeliveryStock> _onOkClicked;
        private EventHandler _onCancelClicked;
        private IEnumerable<ArticleDeliveryStock> _deliveryStock;
        /// <summary>
        /// Stays null until a code is picked from the list; null tells the OK paths to build a
        /// stock entry from the typed text.
        /// </summary>
        private ArticleDeliveryStock _selectedDelivery;

        public EventHandler<ArticleDeliveryStock> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // Setters raise OnPropertyChanged only when Equals reports a real change.
                if (Equals(_onOkClicked, value)) return;
                _onOkClicked = value;
                OnPropertyChanged();
            }
        }

        public EventHandler OnCancelClicked
        {
            get => _onCancelClicked;
            set
            {
                if (Equals(_onCancelClicked, value)) return;
                _onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        public IEnumerable<ArticleDeliveryStock> DeliveryStock
        {
            get => _deliveryStock;
            set
            {
                if (Equals(_deliveryStock, value)) return;
                _deliveryStock = value;
                OnPropertyChanged();
            }
        }
        
        public ArticleDeliveryStock SelectedDelivery
        {
            get => _selectedDelivery;
            set
            {
                if (Equals(_selectedDelivery, value)) return;
                _selectedDelivery = value;
                OnPropertyChanged();
            }
        }

        public LocationPopup(string currentValue, string mainText, DocumentType documentType,
            IEnumerable<ArticleDeliveryStock> ads, string proxyType)
        {
            InitializeComponent();
            Location.Text = currentValue;
            mainTitle.Text = mainText;
            DeliveryStock = ads;

            // For any other proxy type the button's visibility is left as the XAML markup sets it.
            if (proxyType == "SubiektProxy" || proxyType == "NexoProxy" || proxyType == "NavireoProxy")
            {
                if (documentType == DocumentType.PZ || documentType == DocumentType.PZV || documentType == DocumentType.PW || documentType == DocumentType.ZD)
                {
                    DeliveryCodeButton.IsVisible = true;
                }
                else
                {
                    DeliveryCodeButton.IsVisible = false;
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing here also triggers Location_OnFocused, so the current value starts fully
            // selected.
            Location.Focus();
        }

        protected override bool OnBackgroundClicked()
        {
            // A background tap counts as a cancel; the base result decides whether the popup
            // closes.
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The popup is closed before the handler runs.
            await PopupNavigation.PopAsync();

            // A pick from the list takes precedence over the typed text, even if the text was
            // edited afterwards; otherwise the text is wrapped with SubiektID "0".
            if (SelectedDelivery == null)
            {
                SelectedDelivery = new ArticleDeliveryStock
                {
                    DeliveryCode = Location.Text,
                    SubiektID = "0"
                };
            }

            OnOkClicked?.Invoke(this, SelectedDelivery);
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // Unlike OK, the handler runs before the popup closes.
            OnCancelClicked?.Invoke(this, null);
            await PopupNavigation.PopAsync();
        }

        private void Location_OnFocused(object sender, FocusEventArgs e)
        {
            // Cursor at 0 plus a selection of the full length means the next keystroke replaces
            // the old value; null text leaves no selection.
            Location.CursorPosition = 0;

            if (Location.Text != null)
            {
                Location.SelectionLength = Location.Text.Length;
            }
        }

        private async void Location_OnCompleted(object sender, EventArgs e)
        {
            // Pressing Enter in the entry behaves exactly like the OK button.
            await PopupNavigation.PopAsync();

            if (SelectedDelivery == null)
            {
                SelectedDelivery = new ArticleDeliveryStock
                {
                    DeliveryCode = Location.Text,
                    SubiektID = "0"
                };
            }

            OnOkClicked?.Invoke(this, SelectedDelivery);
        }

        private async void DeliveryCodeShow_OnClicked(object sender, EventArgs e)
        {

            // The list popup is stacked on top of this one; its callbacks write back into this
            // popup without closing it.
            var deliveryCodePopup = new DeliveryCodeListPopup(DeliveryStock);

            deliveryCodePopup.OnCancelClicked += (se, val) => { Location.Focus(); };
            deliveryCodePopup.OnOkClicked += async(se, val) =>
            {
                // Any exception while copying the picked value is swallowed, and focus still
                // returns to the entry.
                try
                {
                    Location.Text = val.DeliveryCode;
                    SelectedDelivery = val;
                }
                catch(Exception)
                {
                }
                finally
                {
                    Location.Focus();
                }                
            };

            await PopupNavigation.PushAsync(deliveryCodePopup);
        }
    }
}
