/*
 * A popup page that takes a barcode from a text entry or hands off to a camera path. The OK button
 * and the entry's completion both read the text, close the popup, then raise OnBarcodeScanned with
 * it. The camera button checks camera permission first. When permission is granted it closes the
 * popup and raises OnCameraBtnClicked; otherwise it plays a sound, shows an info message and
 * leaves the popup open.
 */
#pragma warning disable 1591

namespace MobileAppMvvm.Pages.Popups {
    
    
    /// <summary>
    /// CancelScanningPopup
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CancelScanningPopup : global::Rg.Plugins.Popup.Pages.PopupPage {
        
        /// <summary>
        /// Stored as a single delegate, not an event, so assigning the property replaces any
        /// earlier handler.
        /// </summary>
        private global::System.EventHandler<string> OnBarcodeScanned_;
        
        private global::System.EventHandler OnCameraBtnClicked_;

        public global::System.EventHandler<string> OnBarcodeScanned {
            get {
                return this.OnBarcodeScanned_;
            }
            set {
                // Assigning the same delegate again raises no change notification.
                if (object.Equals(this.OnBarcodeScanned_, value)) {
                    return;
                }
                this.OnBarcodeScanned_ = value;
                this.OnPropertyChanged("OnBarcodeScanned");
            }
        }

        public global::System.EventHandler OnCameraBtnClicked {
            get {
                return this.OnCameraBtnClicked_;
            }
            set {
                if (object.Equals(this.OnCameraBtnClicked_, value)) {
                    return;
                }
                this.OnCameraBtnClicked_ = value;
                this.OnPropertyChanged("OnCameraBtnClicked");
            }
        }

        public CancelScanningPopup() {
            this.InitializeComponent();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // The entry gets focus each time the popup appears, so input can start without tapping
            // it.
            this.BarcodeInput.Focus();
        }

        private async void OkButton_OnClicked(object sender, global::System.EventArgs e) {
            // The text is read before the popup closes and is forwarded unchanged, even when null
            // or empty.
            var barcode = this.BarcodeInput.Text;
            await global::Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            
            this.OnBarcodeScanned?.Invoke(this, barcode);
        }

        private async void BarcodeInput_OnCompleted(object sender, global::System.EventArgs e) {
            // If the sender is not an Entry, null is forwarded as the barcode.
            var barcode = (sender as global::Xamarin.Forms.Entry)?.Text;

            await global::Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            
            this.OnBarcodeScanned?.Invoke(this, barcode);
        }

        private async void CameraBtn_OnClicked(object sender, global::System.EventArgs e) {
            var status = await global::MobileAppMvvm.Helpers.PermissionHelper.CheckPermission(global::Plugin.Permissions.Abstractions.Permission.Camera);

            if(status != global::Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                global::Xamarin.Forms.DependencyService.Get<global::MobileAppMvvm.Interfaces.IAudio>().PlaySound();
                global::MobileAppMvvm.Helpers.PageNavigationHelper.ShowInfo("Informacja", "Aplikacja nie ma dostępu do aparatu.");
            }

            // A status other than Granted only notifies the user, so the popup stays open.
            if (status == global::Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await global::Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
            
                // Raised only after the popup has closed, with null event args.
                this.OnCameraBtnClicked?.Invoke(this, null);
            }
        }

        private async void CancelButton_OnClicked(object sender, global::System.EventArgs e) {
            // Closes the popup without raising either handler.
            await global::Rg.Plugins.Popup.Services.PopupNavigation.PopAsync(true);
        }
    }
}
