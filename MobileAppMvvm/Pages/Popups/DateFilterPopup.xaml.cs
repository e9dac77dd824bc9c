/*
 * Shows a popup for choosing a date range and reports the user's choice through three callbacks
 * that the caller assigns. StartDate and EndDate are filled only when OK is pressed, by copying
 * the two pickers; the popup is then popped and OnOkClicked receives the pair. Cancel, Clear and a
 * background tap call their handlers with null arguments, and Cancel and Clear then pop the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DateFilterPopup : PopupPage
    {
        /// <summary>
        /// Item1 carries the start date and Item2 the end date, copied from the pickers.
        /// </summary>
        public EventHandler<Tuple<DateTime, DateTime>> OnOkClicked
	    {
		    get { return _onOkClicked; }
		    set
		    {
			    // An equal value returns early, so bindings get no change notice when the same
			    // handler or date is assigned again.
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
            get { return _onCancelClicked; }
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

        public EventHandler OnClearFilterClicked
        {
            get { return _onClearFilterClicked; }
            set
            {
                if (Equals(_onClearFilterClicked, value))
                {
                    return;
                }

                _onClearFilterClicked = value;
                OnPropertyChanged(nameof(OnClearFilterClicked));
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (Equals(_startDate, value))
                {
                    return;
                }

                _startDate = value;
                OnPropertyChanged(nameof(StartDate));
            }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                if (Equals(_endDate, value))
                {
                    return;
                }

                _endDate = value;
                OnPropertyChanged(nameof(EndDate));
            }
        }

        /// <summary>
        /// The arguments go straight to the pickers, so StartDate and EndDate keep their defaults
        /// until OK is pressed.
        /// </summary>
        public DateFilterPopup(DateTime _startDate, DateTime _endDate)
        {
            InitializeComponent();

            StartingDate.Date = _startDate;
            EndingDate.Date = _endDate;
        }

        protected override void OnAppearing()
        {
        }

        /// <summary>
        /// A background tap counts as a cancel, and the base result decides whether the popup
        /// closes.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }

        async void OkButton_OnClicked(object sender, EventArgs e)
        {
            StartDate = StartingDate.Date;
            EndDate = EndingDate.Date;
            // OnOkClicked runs only after the popup has been removed from the navigation stack.
            await PopupNavigation.PopAsync();
            OnOkClicked?.Invoke(this, new Tuple<DateTime, DateTime>(StartDate, EndDate));
        }    
        
        async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // Unlike OK, this callback fires before the pop, while the popup is still showing.
            OnCancelClicked?.Invoke(this, null);
            await PopupNavigation.PopAsync();
        }  
        
        async void ClearFilter_OnClicked(object sender, EventArgs e)
        {
            OnClearFilterClicked?.Invoke(this, null);
            await PopupNavigation.PopAsync();
        }

        #region Private Fields

        private EventHandler<Tuple<DateTime, DateTime>> _onOkClicked;
        private EventHandler _onCancelClicked;
        private EventHandler _onClearFilterClicked;
        private DateTime _startDate;
        private DateTime _endDate;

        #endregion
    }
}
