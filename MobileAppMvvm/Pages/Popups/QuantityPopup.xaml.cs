/*
 * A popup page collects a decimal quantity, prefilled with the caller's value, and passes it back
 * through OnOkClicked once it validates. The OK button and the entry's Completed handler run the
 * same steps: parse, validate, pop the popup, then invoke the handler with the value rounded to
 * three decimals and true. The constructor flag decides whether zero is accepted. Cancel and a
 * background tap raise OnCancelClicked instead.
 */
using System;
using System.Globalization;
using MobileAppMvvm.Helpers;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuantityPopup : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set only by the constructor here and read on each confirm; when true, zero and any
        /// non-negative value pass, otherwise the rounded value must be above zero.
        /// </summary>
        public bool _AddInInwArticleWithZeroQuantity;
        public QuantityPopup(decimal currentValue, bool AddInInwArticleWithZeroQuantity)
        {
            InitializeComponent();
            // ToString uses the current culture, so the first parse attempt in the confirm
            // handlers reads this text back unchanged.
            Quantity.Text = currentValue.ToString();
            _AddInInwArticleWithZeroQuantity = AddInInwArticleWithZeroQuantity;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Quantity.Focus();
        }

        protected override bool OnBackgroundClicked()
        {
            // The cancel handler is raised with null event args before the base class handles the
            // tap.
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }

        private EventHandler<Tuple<decimal, bool>> _onOkClicked;

        public EventHandler<Tuple<decimal, bool>> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
                // Reassigning the same delegate returns early, so no property change notification
                // is raised.
                if (Equals(_onOkClicked, value))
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
                if (Equals(_onCancelClicked, value))
                {
                    return;
                }

                _onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The popup is popped only for a valid quantity, so on invalid input the error is
            // shown over it and the value can be corrected.
            bool isOk =
                decimal.TryParse(Quantity.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal quantity);

            // The fallback lets a period act as the decimal point when the current culture uses a
            // comma, e.g. "1.5" fails the first attempt and then parses as 1.5; AllowDecimalPoint
            // permits no sign, so "-1" still fails here.
            if (!isOk)
                isOk = decimal.TryParse(Quantity.Text, NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out quantity);

            if (_AddInInwArticleWithZeroQuantity)
            {
                if (!isOk || quantity < 0)
                {
                    await PageNavigationHelper.ShowError("Infromacja", "Podano nieprawidłową ilość");
                    return;
                }

                // Values are rounded to three decimals before reaching the caller, e.g. 2.34567
                // becomes 2.346; a positive input below 0.0005 becomes 0 here, and the other
                // branch checks the rounded value, so it rejects such an input.
                await PopupNavigation.PopAsync(true);
                OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(Decimal.Round(quantity,3), true));
            }
            else
            {
                // Rounding first rejects tiny positives, e.g. 0.0004 rounds to 0.000 and shows the
                // error.
                if (!isOk || Decimal.Round(quantity, 3) <= 0)
                {
                    await PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                    return;
                }

                // The popup is closed before the handler runs, so the handler runs after the page
                // is dismissed.
                await PopupNavigation.PopAsync(true);
                OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(Decimal.Round(quantity,3), true));
            }
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            OnCancelClicked?.Invoke(this, null);
            // Unlike OK, the cancel event is raised before the popup is popped.
            await PopupNavigation.PopAsync(true);
        }

        private void Quantity_OnFocused(object sender, FocusEventArgs e)
        {

            // Selecting the whole text lets the first keystroke replace the prefilled value.
            Quantity.CursorPosition = 0;
            Quantity.SelectionLength = Quantity.Text.Length;
        }

        /// <summary>
        /// Duplicates the OK button's parsing and validation, so a change to one handler must be
        /// mirrored in the other to keep keyboard and button input consistent.
        /// </summary>
        private async void Quantity_OnCompleted(object sender, EventArgs e)
        {
            bool isOk =
                decimal.TryParse(Quantity.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal quantity);

            if (!isOk)
                isOk = decimal.TryParse(Quantity.Text, NumberStyles.AllowDecimalPoint,
                    CultureInfo.InvariantCulture, out quantity);

            if (_AddInInwArticleWithZeroQuantity)
            {
                if (!isOk || quantity < 0)
                {
                    await PageNavigationHelper.ShowError(" Infromacja", "Podano nieprawidłową ilość");
                    return;
                }

                await PopupNavigation.PopAsync(true);
                OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(Decimal.Round(quantity, 3), true));
            }
            else
            {
                if (!isOk || Decimal.Round(quantity, 3) <= 0)
                {
                    await PageNavigationHelper.ShowError("Informacja", "Podano nieprawidłową ilość");
                    return;
                }

                await PopupNavigation.PopAsync(true);
                OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(Decimal.Round(quantity, 3), true));
            }
        }
    }
}
