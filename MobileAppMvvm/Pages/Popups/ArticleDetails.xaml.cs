/*
 * A popup that asks for an article's quantity. The constructor may switch the article's unit of
 * measure and scale its stock for the document type, then binds an (article, quantity) tuple as
 * the page's BindingContext. The OK button and the entry's Completed key run the same
 * parse-and-validate path; on success the popup is popped and OnOkClicked gets the quantity
 * rounded to three decimals. Cancel and background taps raise OnCancelClicked. Callers set the
 * handler properties after construction and before the user confirms.
 */
using System;
using System.Globalization;
using CommonM.Models;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetails : PopupPage
    {
        private Tuple<Article, decimal> _model = null;
        private EventHandler<Tuple<decimal,bool>> _onOkClicked = null;
        private EventHandler _onCancelClicked = null;

        public Tuple<Article, decimal> Model
        {
            get => _model;
            set
            {
                // Tuple equality compares the items, so a new tuple holding the same article and
                // quantity raises no change notification.
                if (Equals(_model, value)) return;
                _model = value;
                OnPropertyChanged();
            }
        }
        
        public EventHandler<Tuple<decimal,bool>> OnOkClicked
        {
            get => _onOkClicked;
            set
            {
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
        
        public bool _AddInInwArticleWithZeroQuantity;
        
        /// <summary>
        /// The article passed in is changed in place, so the caller's object keeps the switched
        /// unit and the divided stock after the popup closes.
        /// </summary>
        public ArticleDetails(Article article, decimal quantity , bool AddInInwArticleWithZeroQuantity ,DocumentType docType, bool canUseUoMSale = false, bool canUseUoMPurchase = false)
        {
            InitializeComponent();
            
            if (canUseUoMPurchase)
            {
                if (docType == DocumentType.PZ || docType == DocumentType.PZV || docType == DocumentType.PW || docType == DocumentType.ZD)
                {
                    article.UnitOfMeasure = article.UnitOfMeasurePurchase;
                    // Stock is divided by the purchase factor; for example, 120 in stock with
                    // UoMPurchasePrec 12 is shown as 10.
                    article.Stock = article.Stock / article.UoMPurchasePrec;
                }
            }

            // This check runs after the purchase one. If both flags are set, only one of the two
            // type lists can match, because they share no document type.
            if (canUseUoMSale)
            {
                if (docType == DocumentType.WZ || docType == DocumentType.WZV || docType == DocumentType.RW || docType == DocumentType.MM || docType == DocumentType.ZK)
                {
                    article.UnitOfMeasure = article.UnitOfMeasureSale;
                    article.Stock = article.Stock / article.UoMSalePrec;
                }
            }
            
            Model = new Tuple<Article, decimal>(article, quantity);
            BindingContext = Model;
            
            _AddInInwArticleWithZeroQuantity = AddInInwArticleWithZeroQuantity;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focusing the entry triggers QuantityInput_OnFocused, which selects the prefilled
            // quantity so that typing replaces it.
            QuantityInput.Focus();
        }

        protected override bool OnBackgroundClicked()
        {
            // The cancel handler runs before the base call, which decides whether the background
            // tap actually closes the popup.
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }

        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            // The popup is popped first, so the cancel handler runs after it has left the
            // navigation stack.
            await PopupNavigation.PopAsync();
            OnCancelClicked?.Invoke(this, null);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The popup is closed only for a valid quantity, so after an invalid entry the error
            // shows over it and the value can be corrected.
            // The Entry is bound two-way to Item2, but a Tuple is immutable, so the typed value is
            // read back from QuantityInput.Text rather than from Model.
            bool isQuantityCorrect = decimal.TryParse(QuantityInput.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal quantity);
            // The fallback covers a dot typed on a comma-decimal culture: "1.5" fails the first
            // parse and the invariant parse gives 1.5. It accepts only digits and a decimal point,
            // so a sign or exponent must pass the first parse.
            if(!isQuantityCorrect)
                isQuantityCorrect = decimal.TryParse(QuantityInput.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out quantity);
            // With this flag set, zero is a valid quantity; otherwise the quantity must be
            // strictly positive.
            if (_AddInInwArticleWithZeroQuantity) 
            {
                if (!isQuantityCorrect || quantity < 0)
                    await MobileAppMvvm.Helpers.PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                else
                {
                    await PopupNavigation.PopAsync();
                    // decimal.Round keeps three decimals, so 2.34567 is reported as 2.346. The
                    // second item is always true here.
                    OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(decimal.Round(quantity,3), true));
                }
            }
            else {
                if (!isQuantityCorrect || quantity <= 0)
                    await MobileAppMvvm.Helpers.PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                else
                {
                    await PopupNavigation.PopAsync();
                    OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(decimal.Round(quantity,3), true));
                }
            }
                
            
        }

        private void QuantityInput_OnFocused(object sender, FocusEventArgs e)
        {
            QuantityInput.CursorPosition = 0;
            // Selecting the whole text after moving the cursor to the start lets the next
            // keystroke overwrite the quantity.
            QuantityInput.SelectionLength = QuantityInput.Text.Length;
        }
        
        private async void QuantityInput_OnCompleted(object sender, EventArgs e)
        {

            // The keyboard's Completed action repeats the OK button's logic, so pressing Enter
            // confirms with the same parsing, limits and rounding.
            bool isQuantityCorrect = decimal.TryParse(QuantityInput.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out decimal quantity);
            if(!isQuantityCorrect)
                isQuantityCorrect = decimal.TryParse(QuantityInput.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out quantity);
            if (_AddInInwArticleWithZeroQuantity) 
            {
                if (!isQuantityCorrect || quantity < 0)
                    await MobileAppMvvm.Helpers.PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                else
                {
                    await PopupNavigation.PopAsync();
                    OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(decimal.Round(quantity,3), true));
                }
            }
            else {
                if (!isQuantityCorrect || quantity <= 0)
                    await MobileAppMvvm.Helpers.PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                else
                {
                    await PopupNavigation.PopAsync();
                    OnOkClicked?.Invoke(this, new Tuple<decimal, bool>(decimal.Round(quantity,3), true));
                }
            }
        }
    }
}
