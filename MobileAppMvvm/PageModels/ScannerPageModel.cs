/*
 * Holds the state of a ZXing-based scan page and hands the scanned text back to the page model
 * that pushed it. The view sets Result and invokes QRScanResultCommand. The command turns off
 * analysis and scanning, then pops this page model with Result.Text as the returned data.
 */
using System;
using FreshMvvm;
using MobileAppMvvm.Interfaces;
using Xamarin.Forms;
using ZXing;

namespace MobileAppMvvm.PageModels
{
    public class ScannerPageModel : FreshBasePageModel
    {
        private Result _result;

        public Result Result
        {
            get { return _result; }
            set
            {
                if (object.Equals(_result, value)) return;

                _result = value;

                // The command property is raised too, so bindings re-read it and get a freshly
                // created Command after each new result.
                RaisePropertyChanged(nameof(QRScanResultCommand));
                RaisePropertyChanged(nameof(Result));
            }
        }

        /// <summary>
        /// Both flags start true, so the bound scanner analyses and scans as soon as the page is
        /// shown.
        /// </summary>
        private bool isAnalyzing = true;

        public bool IsAnalyzing
        {
            get { return isAnalyzing; }
            set
            {
                if (isAnalyzing == value)
                    return;
                if (object.Equals(isAnalyzing, value))
                    return;

                isAnalyzing = value;
                RaisePropertyChanged(nameof(IsAnalyzing));
            }
        }

        private bool isScanning = true;

        public bool IsScanning
        {
            get { return isScanning; }
            set
            {
                if (isScanning == value)
                    return;
                if (object.Equals(isScanning, value))
                    return;

                isScanning = value;
                RaisePropertyChanged(nameof(IsScanning));
            }
        }

        public Command QRScanResultCommand
        {
            get
            {
                return new Command(() =>
                {
                    // Both flags are cleared before popping, so the bound scanner stops reporting
                    // results while navigation is pending.
                    IsAnalyzing = false;
                    IsScanning = false;

                    // The pop is posted to the main thread, so navigation runs on the UI thread
                    // whichever thread invoked the command.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        CoreMethods.PopPageModel(Result.Text);
                    });
                });
            }
        }
    }
}
