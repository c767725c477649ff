/*
 * Collects an order or invoice number, either typed in or passed from the barcode scanner, and
 * checks it against the server. On success it stores the number in the shared Utility state and
 * starts the truck offload. Next runs the check, while Scan replaces the main page with the
 * scanner, which later rebuilds this page with the scanned text. Every move resets MainPage
 * instead of pushing a page, so there is no back stack to return through.
 */
using CQDelivery.Models;
using CQDelivery.Utility;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CQDelivery.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderNumber : ContentPage
    {
        public OrderNumber()
        {
            InitializeComponent();
            // The label wording comes from the shared offload type, so a value of Invoice shows
            // "Invoice Number"; that value must be set before this page is built.
            lblNumber.Text = string.Format("{0} Number", Utility.Utility.OffLoadType);
        }
        public OrderNumber(string orderNumber)
        {
            InitializeComponent();
            lblNumber.Text = string.Format("{0} Number", Utility.Utility.OffLoadType);
            txtOrderNumber.Text = orderNumber;
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // The dashboard becomes the new root, and returning true stops the platform's default
            // back handling.
            App.Current.MainPage = new NavigationPage(new DashBoard());
            return true;
        }
        void btnScan_Clicked(object sender, EventArgs e)
        {
            // Passing Order makes the scanner send its result back to this page instead of the
            // OffLoad page.
            App.Current.MainPage = new NavigationPage(new ScanBarcode(Utility.OffLoad.OffLoadType.Order));
        }
        async void btnNext_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Null or empty text never reaches the server, but whitespace-only text does.
                if (!string.IsNullOrEmpty(txtOrderNumber.Text))
                {
                    await isOffLoadNumberValid(txtOrderNumber.Text);
                }
                else
                {
                    await DisplayAlert("Alert!", "Please scan or input order number", "Ok");
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong. Please try again.", "Ok");
                return;
            }
        }
        async Task isOffLoadNumberValid(string offLoadNumber)
        {
            try
            {
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);
                // The order number is URL-encoded, so it reaches the server as typed.
                string strJSON = await Utility.Utility.HttpClient.GetStringAsync(
                   string.Format("{0}/CQWebAPI/OffLoad/ValidateOrderNumber?credentials={1}&offLoadType={2}&offLoadNumber={3}",
                   Utility.Utility.HotName, Utility.Utility.UserKey, Utility.Utility.OffLoadType, Uri.EscapeDataString(offLoadNumber)));

                MessageModel oReturn = JsonConvert.DeserializeObject<MessageModel>(strJSON);
                // Any code other than "SUC" shows the server's description, and the number is not
                // stored.
                if (oReturn.MessageCode != "SUC")
                {
                    await DisplayAlert("Alert!", oReturn.MessageDescription, "Ok");
                }
                else
                {
                    // The shared number is set before OffLoadTruck is awaited, so it is already in
                    // place when that step runs.
                    Utility.Utility.OffLoadNumber = offLoadNumber;
                    await Utility.OffLoad.OffLoadTruck(Utility.Utility.OffLoadType,gContent);
                }
                // This removes the indicator added at the start on both the rejection and success
                // paths.
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
            catch (Exception)
            {
                // Network, deserialization and offload failures all end here, and the indicator is
                // still removed.
                await DisplayAlert("Error", "Something went wrong. Please scan again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
                return;
            }
        }
    }
}
