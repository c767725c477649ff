/*
 * Hosts a ZXing scanner view that keeps the screen awake and, on a scan, passes the decoded text
 * to the next page as a new root. OffLoadType, set by the second constructor, picks the
 * destination: Order or Invoice go to OrderNumber, and any other value goes to the OffLoad page.
 * The back button makes the same choice but opens the target page with no number.
 */
using CQDelivery.Utility;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing;

namespace CQDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanBarcode : ContentPage
    {
        public string barCode { get; set; }
        public Utility.OffLoad.OffLoadType OffLoadType { get; set; }
        public ScanBarcode()
        {
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;
        }
        public ScanBarcode(Utility.OffLoad.OffLoadType offLoadType)
        {
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;
            OffLoadType = offLoadType;
        }
        private void scanView_OnScanResult(Result result)
        {
            // The page swap is marshalled to the main thread because the scan result can arrive
            // off the UI thread.
            Device.BeginInvokeOnMainThread(async () => {
                if (OffLoadType == Utility.OffLoad.OffLoadType.Order || OffLoadType == Utility.OffLoad.OffLoadType.Invoice)
                {
                    App.Current.MainPage = new NavigationPage(new OrderNumber(result.Text));
                }
                else
                {
                    App.Current.MainPage = new NavigationPage(new OffLoad(result.Text));
                }
                await Navigation.PopAsync(true);
            });
        }

        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            if (OffLoadType == Utility.OffLoad.OffLoadType.Order || OffLoadType == Utility.OffLoad.OffLoadType.Invoice)
            {
                App.Current.MainPage = new NavigationPage(new OrderNumber());
            }
            else
            {
                App.Current.MainPage = new NavigationPage(new OffLoad());
            }
            return true;
        }
    }
}
