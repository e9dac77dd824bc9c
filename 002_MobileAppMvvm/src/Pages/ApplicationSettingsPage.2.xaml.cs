using System;
using MobileAppMvvm.Shared.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileAppMvvm.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsPage : ContentPage
    {
        public ApplicationSettingsPage()
        {
            InitializeComponent();
            // Must run after InitializeComponent, because the pickers it fills are created there.
            InitializeFields();
        }

        private void InitializeFields()
        {
            SortArticles.ItemsSource = Enum.GetNames(typeof(ApplicationSettings.Sorting));
            // Enum.Parse throws if the saved preference is null or is not a Sorting name or value,
            // so the page fails to open.
            SortArticles.SelectedItem = Enum.Parse(typeof(ApplicationSettings.Sorting), ApplicationSettings.SortingArticleInfo);
            SortDocItems.ItemsSource = Enum.GetNames(typeof(ApplicationSettings.Sorting));
            SortDocItems.SelectedItem = Enum.Parse(typeof(ApplicationSettings.Sorting), ApplicationSettings.SortingDocItemsInfo);
        }
    }
}
