/*
 * Shows a comment in a popup entry and reports the outcome through two handler properties: OK
 * passes the entry's text, while Cancel and a background tap pass null. Each button invokes its
 * handler before popping the topmost popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CommentPopup : PopupPage
    {
        private EventHandler<string> onOkClicked;
        private EventHandler onCancelClicked;
        public EventHandler<string> OnOkClicked
        {
            get { return onOkClicked; }
            set
            {
                // Assigning the same delegate again returns early, so no property-change
                // notification is raised.
                if (object.Equals(onOkClicked, value))
                {
                    return;
                }
                onOkClicked = value;
                OnPropertyChanged("OnOkClicked");
            }
        }
        public EventHandler OnCancelClicked
        {
            get { return onCancelClicked; }
            set
            {
                if (object.Equals(onCancelClicked, value))
                {
                    return;
                }
                onCancelClicked = value;
                OnPropertyChanged("OnCancelClicked");
            }
        }

        public CommentPopup(string currentComment, bool isCompleted)
        {
            InitializeComponent();

            Comment.Text = currentComment;

            // A completed item keeps its comment visible but read-only.
            Comment.IsEnabled = !isCompleted;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            Comment.Focus();
        }

        protected override bool OnBackgroundClicked()
        {
            // The cancel handler runs first, and the base call then decides whether the popup
            // actually closes.
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }
        async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // With no handler set, the popup still closes but the text is dropped.
            OnOkClicked?.Invoke(this, Comment.Text);
            await PopupNavigation.PopAsync();
        }

        async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(this, null);
            await PopupNavigation.PopAsync();
        }
    }
}
