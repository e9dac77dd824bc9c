/*
 * Collects a quantity for an article together with a delivery (batch) code and, optionally, an
 * expiry date, and hands the result back through the OnOkClicked and OnCancelClicked handlers. The
 * constructor converts the article's unit and stock for the document type, binds the page to a
 * tuple of article, quantity and code, and sets which controls show. A second popup, opened from
 * the code button, lists DeliveryStock; picking a batch fills the code field, the expiry and,
 * optionally, the quantity, and stores that batch in SelectedDelivery. OK or the keyboard's done
 * key then parses the quantity. It builds a batch from the typed code when that code no longer
 * matches SelectedDelivery, closes the popup and raises OnOkClicked with the rounded quantity.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CommonM.Models;
using FreshMvvm;
using MobileAppMvvm.Behaviors;
using MobileAppMvvm.Helpers;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages.Popups
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ArticleDetailsWithDeliveryCodePopup : PopupPage
    {
        /// <summary>
        /// Article, starting quantity and delivery code, set once in the constructor and used as
        /// the page's BindingContext.
        /// </summary>
        private Tuple<Article, decimal,string> model;
        public Tuple<Article, decimal,string> Model
        {
            get => model;
            set
            {
                if (Equals(model, value))
                    return;
                model = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Receives the rounded quantity, the chosen or typed batch and a flag; both submit paths
        /// pass true as the flag, and the handler is raised only after the popup has been popped.
        /// </summary>
        private EventHandler<Tuple<decimal, ArticleDeliveryStock,bool>> onOkClicked;
        public EventHandler<Tuple<decimal, ArticleDeliveryStock,bool>> OnOkClicked
        {
            get => onOkClicked;
            set
            {
                if (Equals(onOkClicked, value))
                    return;
                onOkClicked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raised with null args when the popup is dismissed, either by Cancel or by a tap on the
        /// background.
        /// </summary>
        private EventHandler onCancelClicked;
        public EventHandler OnCancelClicked
        {
            get => onCancelClicked;
            set
            {
                if (Equals(onCancelClicked, value))
                    return;
                onCancelClicked = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// When set, a quantity of zero is accepted on submit; negative or unparsable quantities
        /// are refused either way.
        /// </summary>
        public bool _AddInInwArticleWithZeroQuantity;
        /// <summary>
        /// When set, the expiry date controls show and the picker's date goes into a typed batch;
        /// otherwise a typed batch gets an empty ExpirationDate.
        /// </summary>
        public bool _AddExpirationDateToDeliveryCode;
        private DocumentType _documentType;
        /// <summary>
        /// Decides the unit conversion, whether the batch list button shows and whether a chosen
        /// batch fills in the quantity; WZ, WZV, RW, MM and ZK share the latter two rules.
        /// </summary>
        public DocumentType DocumentType
        {
            get { return _documentType; }
            set
            {
                if (_documentType == value)
                    return;

                _documentType = value;
                OnPropertyChanged();
            }
        }

        List<string> deliveryCodeList;
        private List<string> DeliveryCodeList
        {
            get => deliveryCodeList;
            set
            {
                if (Equals(deliveryCodeList, value))
                    return;
                deliveryCodeList = value;
                OnPropertyChanged();
            }
        }

        private IEnumerable<ArticleDeliveryStock> deliveryStock;
        /// <summary>
        /// Batches offered in the list popup, passed to it as given.
        /// </summary>
        public IEnumerable<ArticleDeliveryStock> DeliveryStock
        {
            get => deliveryStock;
            set
            {
                if (Equals(deliveryStock, value))
                    return;
                deliveryStock = value;
                OnPropertyChanged();
            }
        }

        private ArticleDeliveryStock _selectedDelivery;
        /// <summary>
        /// Batch tied to the code field: passed in, picked from the list, or built from the typed
        /// code on submit.
        /// </summary>
        public ArticleDeliveryStock SelectedDelivery
        {
            get => _selectedDelivery;
            set
            {
                if (Equals(_selectedDelivery, value))
                    return;

                _selectedDelivery = value;
                OnPropertyChanged();
            }
        }

        private bool _setMAXDeliveryInNewDoc;
        /// <summary>
        /// When set on a WZ, WZV, RW, MM or ZK document, choosing a batch replaces the quantity
        /// with that batch's AvailableDeliveryStock.
        /// </summary>
        public bool SetMAXDeliveryInNewDoc
        {
            get { return _setMAXDeliveryInNewDoc; }
            set
            {
                if (_setMAXDeliveryInNewDoc == value)
                    return;

                _setMAXDeliveryInNewDoc = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// ads feeds the batch list, delivery is an optional preselected batch, and proxyType
        /// together with docType decides whether the batch list button shows.
        /// </summary>
        public ArticleDetailsWithDeliveryCodePopup(Article article, decimal quantity, bool addInInwArticleWithZeroQuantity, string DeliveryCode, IEnumerable<ArticleDeliveryStock> ads, 
                                                    DocumentType docType, string proxyType, ArticleDeliveryStock delivery = null,
                                                    bool canUseUoMSale = false, bool canUseUoMPurchase = false, bool AddExpirationDateToDeliveryCode = false,
                                                    bool setMAXDeliveryInNewDoc = false)
        {
            InitializeComponent();
            DocumentType = docType;
            SetMAXDeliveryInNewDoc = setMAXDeliveryInNewDoc;

            // The article passed in is changed in place, so the caller sees the new unit and
            // stock. The two document type sets share no member, so at most one conversion
            // applies. Example: Stock 24 with UoMPurchasePrec 12 on a PZ document becomes 2.
            if (canUseUoMPurchase)
            {
                if (docType == DocumentType.PZ || docType == DocumentType.PZV || docType == DocumentType.PW || docType == DocumentType.ZD)
                {
                    article.UnitOfMeasure = article.UnitOfMeasurePurchase;
                    article.Stock = article.Stock / article.UoMPurchasePrec;
                }
            }
            if (canUseUoMSale)
            {
                if (docType == DocumentType.WZ || docType == DocumentType.WZV || docType == DocumentType.RW || docType == DocumentType.MM || docType == DocumentType.ZK)
                {
                    article.UnitOfMeasure = article.UnitOfMeasureSale;
                    article.Stock = article.Stock / article.UoMSalePrec;
                }
            }
            // Submit reads the quantity back from QuantityInput text, not from this tuple.
            Model = new Tuple<Article, decimal,string>(article, quantity, DeliveryCode);
            BindingContext = Model;
            _AddInInwArticleWithZeroQuantity = addInInwArticleWithZeroQuantity;
            _AddExpirationDateToDeliveryCode = AddExpirationDateToDeliveryCode;
            DeliveryStock = ads;


            // The batch list button shows only for these three proxy type strings, and among them
            // only on WZ, WZV, RW, MM and ZK documents.
            if (proxyType == "SubiektProxy" || proxyType == "NexoProxy" || proxyType == "NavireoProxy")
            {
                if (docType == DocumentType.WZ || docType == DocumentType.WZV || docType == DocumentType.RW || docType == DocumentType.MM || docType == DocumentType.ZK)
                    DeliveryCodeButton.IsVisible = true;
                else
                    DeliveryCodeButton.IsVisible = false;
            }
            else
            {
                DeliveryCodeButton.IsVisible = false;
            }

            // A preselected batch fills the code field, so if the code is left unchanged, submit
            // keeps this batch rather than building a new one.
            if (delivery != null)
            {
                SelectedDelivery = delivery;

                DeliveryCodeInput.Text = SelectedDelivery.DeliveryCode;

                if ((DocumentType == DocumentType.WZ || DocumentType == DocumentType.WZV || DocumentType == DocumentType.RW || DocumentType == DocumentType.MM || DocumentType == DocumentType.ZK) 
                    && SetMAXDeliveryInNewDoc)
                    QuantityInput.Text = SelectedDelivery.AvailableDeliveryStock.ToString();

                if (AddExpirationDateToDeliveryCode)
                {
                    // ExpirationDate is read by position: characters 0-1 are the day, 3-4 the
                    // month and 6-9 the year, so it needs at least ten characters with digits
                    // there, as in a dd.MM.yyyy layout.
                    var expYear = int.Parse(SelectedDelivery.ExpirationDate.Substring(6, 4));
                    var expMonth = int.Parse(SelectedDelivery.ExpirationDate.Substring(3, 2));
                    var expDay = int.Parse(SelectedDelivery.ExpirationDate.Substring(0, 2));
                    // A year of 1901 or less hides the date controls instead of setting the
                    // picker.
                    if (expYear > 1901)
                    {
                        DeliveryDatePicker.IsVisible = true;
                        DeliveryDateLabel.IsVisible = true;
                        DeliveryDatePicker.Date = new DateTime(expYear, expMonth, expDay);
                    }
                    else
                    {
                        DeliveryDatePicker.IsVisible = false;
                        DeliveryDateLabel.IsVisible = false;
                    }
                }
                else
                {
                    DeliveryDatePicker.IsVisible = false;
                    DeliveryDateLabel.IsVisible = false;
                }
            }

            // This runs after the block above and sets the date controls' visibility again from
            // the flag alone; a picker date set above stays, but the controls show whenever the
            // flag is on.
            if (AddExpirationDateToDeliveryCode)
            {
                DeliveryDatePicker.IsVisible = true;
                DeliveryDateLabel.IsVisible = true;
            }
            else
            {
                DeliveryDatePicker.IsVisible = false;
                DeliveryDateLabel.IsVisible = false;
            }
        }

        /// <summary>
        /// Focus goes to the quantity field each time the popup appears, and
        /// QuantityInput_OnFocused then selects its text.
        /// </summary>
        protected override  void OnAppearing()
        {
            base.OnAppearing();
             QuantityInput.Focus();
        }

        /// <summary>
        /// Cancel is raised before the base handling, which decides whether the page actually
        /// closes.
        /// </summary>
        protected override bool OnBackgroundClicked()
        {
            OnCancelClicked?.Invoke(this, null);
            return base.OnBackgroundClicked();
        }

        /// <summary>
        /// Pops first and then notifies, so the cancel handler runs with this popup already closed.
        /// </summary>
        private async void CancelButton_OnClicked(object sender, EventArgs e)
        {
            await PopupNavigation.PopAsync();
            OnCancelClicked?.Invoke(this, null);
        }

        /// <summary>
        /// A new list popup is made on each press, and its handlers are attached before it is
        /// pushed, so each press has its own handlers.
        /// </summary>
        private async void DeliveryCodeShow_OnClicked(object sender, EventArgs e)
        {
            var deliveryCodeList = new DeliveryCodeListPopup(DeliveryStock);
            deliveryCodeList.OnCancelClicked += (se, val) =>
            {
                DeliveryCodeInput.Focus();
            };
            deliveryCodeList.OnOkClicked += async (se, val) =>
            {
                try
                {
                    // Any exception while reading the chosen batch, such as a malformed expiry
                    // date, is swallowed. The code field and SelectedDelivery are set first, so
                    // they always name the same batch.
                    DeliveryCodeInput.Text = val.DeliveryCode;
                    SelectedDelivery = val;
                    // Same positional date reading and 1901 cutoff as in the constructor.
                    if (_AddExpirationDateToDeliveryCode)
                    {
                        var expYear = int.Parse(val.ExpirationDate.Substring(6, 4));
                        var expMonth = int.Parse(val.ExpirationDate.Substring(3, 2));
                        var expDay = int.Parse(val.ExpirationDate.Substring(0, 2));
                        if (expYear > 1901)
                        {
                            DeliveryDatePicker.IsVisible = true;
                            DeliveryDateLabel.IsVisible = true;
                            DeliveryDatePicker.Date = new DateTime(expYear, expMonth, expDay);
                        }
                        else
                        {
                            DeliveryDatePicker.IsVisible = false;
                            DeliveryDateLabel.IsVisible = false;
                        }
                    }
                    else
                    {
                        DeliveryDatePicker.IsVisible = false;
                        DeliveryDateLabel.IsVisible = false;
                    }

                    // The quantity is overwritten only on these five types with
                    // SetMAXDeliveryInNewDoc on; otherwise the quantity already typed stays.
                    if (DocumentType == DocumentType.WZ || DocumentType == DocumentType.WZV || DocumentType == DocumentType.RW || DocumentType == DocumentType.MM || DocumentType == DocumentType.ZK)
                        if (SetMAXDeliveryInNewDoc)
                            QuantityInput.Text = SelectedDelivery.AvailableDeliveryStock.ToString();
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Focus returns to the code field even when reading the chosen batch failed.
                    DeliveryCodeInput.Focus();
                }
            };
            await PopupNavigation.PushAsync(deliveryCodeList);
        }

        private async void OkButton_OnClicked(object sender, EventArgs e)
        {
            // The popup closes only for a valid quantity, so an invalid one shows an error over
            // it and can be corrected.
            decimal quantity;
            bool qntParsed;
            // The typed code is compared to SelectedDelivery.DeliveryCode by exact, case-sensitive
            // string equality; on a match the chosen batch keeps its own Id and expiry, and the
            // picker's date is not used.
            var dcInput = DeliveryCodeInput.Text;
            // The picker's date is formatted with the current culture's short date pattern and
            // goes only into a typed batch.
            string dcISODate = DeliveryDatePicker.Date.ToShortDateString();
            if (!_AddExpirationDateToDeliveryCode)
                dcISODate = "";
            // With no batch picked from the list or passed in, or with another code typed over
            // it, a batch is built from the typed code.
            if (SelectedDelivery == null || SelectedDelivery.DeliveryCode != dcInput)
                SelectedDelivery = new ArticleDeliveryStock()
                {
                    DeliveryCode = dcInput,
                    Id = 0,
                    SubiektID = "0",
                    ExpirationDate = dcISODate
                };

            // Parsing tries the current culture first, then the invariant culture with only a
            // decimal point allowed. Example: where the culture's decimal separator is a comma,
            // 1.5 fails the first parse and the second reads it as 1.5; a sign or surrounding
            // spaces pass only the first.
            qntParsed = decimal.TryParse(QuantityInput.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out quantity);
            if (!qntParsed)
                qntParsed = decimal.TryParse(QuantityInput.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out quantity);

            // Zero passes only when the flag is on; a negative quantity is refused in both
            // branches.
            if (_AddInInwArticleWithZeroQuantity)
            {
                if (!qntParsed || quantity < 0)
                {
                    await PageNavigationHelper.ShowError("Uwaga", "Podano nieprawidłową ilość");
                }
                else
                {
                    await PopupNavigation.PopAsync();
                    // Rounded to three places, so 2.34567 is sent as 2.346.
                    OnOkClicked?.Invoke(this, new Tuple<decimal, ArticleDeliveryStock,bool>(Math.Round(quantity, 3), SelectedDelivery,true));
                }
            }
            else
            {
                if (!qntParsed || quantity <= 0)
                {
                    await PageNavigationHelper.ShowError("Informacja", "Podano nieprawidłową ilość");
                }
                else
                {
                    await PopupNavigation.PopAsync();
                    OnOkClicked?.Invoke(this, new Tuple<decimal, ArticleDeliveryStock,bool>(Math.Round(quantity, 3), SelectedDelivery,true));
                }
            }
        }

        /// <summary>
        /// Selects the whole quantity, so typing replaces it instead of appending.
        /// </summary>
        private void QuantityInput_OnFocused(object sender, FocusEventArgs e)
        {
            QuantityInput.CursorPosition = 0;
            QuantityInput.SelectionLength = QuantityInput.Text.Length;
        }

        private void DeliveryCodeInput_OnFocused(object sender, FocusEventArgs e)
        {
            DeliveryCodeInput.CursorPosition = 0;
            // A null Text selects nothing.
            DeliveryCodeInput.SelectionLength = DeliveryCodeInput.Text?.Length ?? 0;
        }

        /// <summary>
        /// The keyboard's done key on the quantity field submits like OK.
        /// </summary>
        private async void QuantityInput_OnCompleted(object sender, EventArgs e)
        {

            // Builds the batch and parses the quantity the same way as OkButton_OnClicked.
            decimal quantity;
            bool qntParsed;
            var dcInput = DeliveryCodeInput.Text;
            string dcISODate = DeliveryDatePicker.Date.ToShortDateString();
            
            if (!_AddExpirationDateToDeliveryCode)
                dcISODate = "";
            if (SelectedDelivery == null || SelectedDelivery.DeliveryCode != dcInput)
                SelectedDelivery = new ArticleDeliveryStock()
                {
                    DeliveryCode = dcInput,
                    Id = 0,
                    SubiektID = "0",
                    ExpirationDate = dcISODate
                };

            qntParsed = decimal.TryParse(QuantityInput.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out quantity);
            if (!qntParsed)
                qntParsed = decimal.TryParse(QuantityInput.Text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out quantity);

            // The same rules as OkButton_OnClicked in one condition: an unparsable or negative
            // quantity is refused, and zero only when _AddInInwArticleWithZeroQuantity is off; the
            // error title here does not depend on the flag.
            if (!qntParsed || quantity < 0 || (quantity == 0 && !_AddInInwArticleWithZeroQuantity))
            {
                await PageNavigationHelper.ShowError("Informacja", "Podano nieprawidłową ilość");
            }
            else
            {
                // Popped before OnOkClicked is raised, with the quantity rounded to three places
                // as on OK.
                await PopupNavigation.PopAsync();
                OnOkClicked?.Invoke(this, new Tuple<decimal, ArticleDeliveryStock, bool>(Math.Round(quantity, 3), SelectedDelivery, true));
            }
        }
    }
}
