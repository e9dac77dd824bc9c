/*
 * Backs a contractor picker page. It shows the contractor list when the page appears with an empty
 * search, runs a debounced search whenever Input changes, and hands the tapped contractor back to
 * the previous page model. The constructor builds the search pipeline from the model's own
 * PropertyChanged events. ViewIsAppearing subscribes to that pipeline and ViewIsDisappearing
 * disposes the subscription, so search results reach Items only while the page is shown.
 */
namespace MobileAppMvvm.PageModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Acr.UserDialogs;
    using CommonM.Models;
    using FreshMvvm;
    using System.Reactive.Linq;
    using Services;
    using Services.Interfaces;
    using Xamarin.Forms;

    public class ContractorListPageModel : FreshBasePageModel
    {
        private readonly IUserDialogs _userDialogs;
        private readonly IDataService _dataService;
        private readonly IContractorService _contractorService;
        private IObservable<IEnumerable<Contractor>> stream;
        private IDisposable subscriber;
        private string input;
        private bool isLoading;
        private Contractor selectedContractor;
        private IEnumerable<Contractor> items;

        public IObservable<IEnumerable<Contractor>> Stream
        {
            get { return stream; }
            set
            {
                if (Equals(stream, value))
                    return;
                stream = value;
                RaisePropertyChanged(nameof(Stream));
            }
        }

        public IDisposable Subscriber
        {
            get { return subscriber; }
            set
            {
                if (Equals(subscriber, value))
                    return;
                subscriber = value;
                RaisePropertyChanged(nameof(Subscriber));
            }
        }

        /// <summary>
        /// Looks the entry up by name on the current page at each access, so the page must define
        /// an element named SearchInput for the focus call in ViewIsAppearing.
        /// </summary>
        public Entry ContractorInput => CurrentPage.FindByName<Entry>("SearchInput");

        public string Input
        {
            get { return input; }
            set
            {
                if (string.Equals(input, value, StringComparison.Ordinal))
                    return;
                input = value;
                RaisePropertyChanged(nameof(Input));
            }
        }

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (isLoading == value)
                    return;
                isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public Contractor SelectedContractor
        {
            get { return selectedContractor; }
            set
            {
                if (Equals(selectedContractor, value))
                    return;
                selectedContractor = value;
                RaisePropertyChanged(nameof(SelectedContractor));
            }
        }

        public IEnumerable<Contractor> Items
        {
            get { return items; }
            set
            {
                if (Equals(items, value))
                    return;
                items = value;
                RaisePropertyChanged(nameof(Items));
            }
        }

        public ContractorListPageModel(IUserDialogs userDialogs, IDataService dataService,
            IContractorService contractorService)
        {
            _contractorService = contractorService;
            _userDialogs = userDialogs;
            _dataService = dataService;
            // Only Input changes pass the filter, so the events raised for Stream, IsLoading or
            // Items never start a search. Throttle waits until Input has stayed unchanged for 500
            // ms: typing a, ab, abc quickly yields one fetch, for abc, 500 ms after the last key.
            // Switch follows only the newest fetch and drops any earlier one still running.
            Stream = Observable.FromEventPattern<PropertyChangedEventArgs>(this, "PropertyChanged")
                .Where(x => x.EventArgs.PropertyName == "Input")
                .Throttle(TimeSpan.FromMilliseconds(500))
                .Select(_ => Observable.FromAsync(async (cts) =>
                {
                    // If GetContractors throws, the error ends the stream for this subscription,
                    // whose error handler ends the loading.
                    IsLoading = true;
                    // Input is read when the fetch starts, which after the throttle is the latest
                    // typed value.
                    var contractors = await _contractorService.GetContractors(Input);
                    IsLoading = false;
                    // When Switch has moved on, the token is cancelled and an empty list replaces
                    // the stale result. GetContractors is not given the token, so the call itself
                    // still completes.
                    return cts.IsCancellationRequested ? new List<Contractor>() : contractors;
                }))
                .Switch();
        }

        public override void Init(object initData)
        {
            base.Init(initData);
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // Subscribing here makes the search stream live each time the page appears; results
            // are shown on the main thread, and a failed fetch ends the loading with its error.
            Subscriber = Stream.Subscribe(items =>
            {
                Device.BeginInvokeOnMainThread(() => Items = items);
            }, ex => Device.BeginInvokeOnMainThread(async () =>
            {
                IsLoading = false;
                DependencyService.Get<MobileAppMvvm.Interfaces.IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", ex.Message, "Ok");
            }));
            // The stream fires only on Input changes, so this direct load fills the list on first
            // display; it does nothing when a search is already entered.
            await LoadContractors(Input);
            ContractorInput.Focus();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Disposing stops the throttled search; ViewIsAppearing subscribes again.
            Subscriber.Dispose();
        }

        public Command<Contractor> ItemTapped
        {
            get
            {
                return new Command<Contractor>(async item =>
                {
                    // Only the first tap acts: once SelectedContractor is set, later taps are
                    // ignored and a double tap cannot pop twice. The chosen contractor is passed
                    // back as the pop's data.
                    if (SelectedContractor == null)
                    {
                        SelectedContractor = item;
                        await CoreMethods.PopPageModel(SelectedContractor);
                    }
                });
            }
        }

        private async Task LoadContractors(string search)
        {
            if (!string.IsNullOrEmpty(search))
            {
                return;
            }
            try
            {
                _userDialogs.ShowLoading("Ładowanie");
                // Passes an empty search term and runs the call through Task.Run; Items is
                // assigned after the await.
                Items = await Task.Run(async () => await _contractorService.GetContractors(""));

            }
            catch (Exception exception)
            {
                // Hides the dialog before the alert so the message is not covered; finally hides
                // it again on every path.
                _userDialogs.HideLoading();
                DependencyService.Get<MobileAppMvvm.Interfaces.IAudio>().PlaySound();
                await CoreMethods.DisplayAlert("Błąd", exception.Message, "Ok");
            }
            finally
            {
                _userDialogs.HideLoading();
            }
        }
    }
}
