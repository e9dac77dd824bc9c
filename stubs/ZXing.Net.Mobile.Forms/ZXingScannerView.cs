// Stand-in for ZXing.Net.Mobile.Forms: the camera scanner view and its overlay. The camera is a
// device stand-in: while the view scans and analyses, Camera.Show(text) is the code in front of
// it, and the view reports it as a served ZXing.Result.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using ZXing;

namespace ZXing.Net.Mobile.Forms
{
    public class ZXingScannerView : View
    {
        private static readonly List<WeakReference<ZXingScannerView>> _views = new List<WeakReference<ZXingScannerView>>();

        public static readonly BindableProperty IsScanningProperty =
            BindableProperty.Create(nameof(IsScanning), typeof(bool), typeof(ZXingScannerView), false);
        public static readonly BindableProperty IsAnalyzingProperty =
            BindableProperty.Create(nameof(IsAnalyzing), typeof(bool), typeof(ZXingScannerView), true);
        public static readonly BindableProperty ResultProperty =
            BindableProperty.Create(nameof(Result), typeof(Result), typeof(ZXingScannerView), null, BindingMode.OneWayToSource);
        public static readonly BindableProperty ScanResultCommandProperty =
            BindableProperty.Create(nameof(ScanResultCommand), typeof(ICommand), typeof(ZXingScannerView));

        public ZXingScannerView()
        {
            lock (_views)
                _views.Add(new WeakReference<ZXingScannerView>(this));
        }

        public bool IsScanning { get => (bool)GetValue(IsScanningProperty); set => SetValue(IsScanningProperty, value); }
        public bool IsAnalyzing { get => (bool)GetValue(IsAnalyzingProperty); set => SetValue(IsAnalyzingProperty, value); }
        public Result Result { get => (Result)GetValue(ResultProperty); set => SetValue(ResultProperty, value); }
        public ICommand ScanResultCommand { get => (ICommand)GetValue(ScanResultCommandProperty); set => SetValue(ScanResultCommandProperty, value); }

        /// <summary>Whether the view's page is still in the app: the camera stops with a page that is left.</summary>
        private bool IsShown()
        {
            Element element = this;
            while (element.Parent != null)
                element = element.Parent;
            return element is Application;
        }

        /// <summary>The camera of the device: every view shown that scans now sees this code.</summary>
        public static class Camera
        {
            public static void Show(string text)
            {
                var seen = new List<ZXingScannerView>();
                lock (_views)
                    foreach (var reference in _views)
                        if (reference.TryGetTarget(out var view) && view.IsScanning && view.IsAnalyzing && view.IsShown())
                            seen.Add(view);
                foreach (var view in seen)
                    view.Report(new Result(text, null, null, BarcodeFormat.EAN_13));
            }
        }

        private void Report(Result result)
        {
            Result = result;
            if (ScanResultCommand?.CanExecute(result) == true)
                ScanResultCommand.Execute(result);
        }
    }

    public class ZXingDefaultOverlay : Grid
    {
        public bool ShowFlashButton { get; set; }
    }
}
