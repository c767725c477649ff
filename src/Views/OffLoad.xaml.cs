/*
 * Handles the off-load of scanned boxes for the current transaction. Each scanned or typed barcode
 * is posted to the web API, and the list of jobs already recorded is reloaded. The user can delete
 * a job after confirming, and finally mark the off-load complete. Shared state lives in
 * Utility.Utility: user key, transaction number, host, the shared HttpClient and the scanned-box
 * count. Insert, delete and complete show the activity indicator on gContent before calling the
 * server, and insert and delete both end by calling SearchOffLoadjobs, which refreshes the list,
 * toggles the Complete panel and removes the indicator.
 */
using System;
using System.Collections.ObjectModel;
using System.Text;
using CQDelivery.Models;
using CQDelivery.Utility;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Net.Http;
using Xamarin.Forms;

using Xamarin.Essentials;

using System.Runtime.CompilerServices;

namespace CQDelivery.Views
{
    public partial class OffLoad : ContentPage, INotifyPropertyChanged
    {
        private ObservableCollection<OffLoad> _listOffLoad;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<OffLoad> ListOffLoad
        {
            get
            {
                return _listOffLoad;
            }
            set
            {
                // A change notification is raised only when a different collection instance is
                // assigned; reassigning the same instance raises nothing.
                if (_listOffLoad != value)
                {
                    _listOffLoad = value;
                    NotifyPropertyChanged(nameof(ListOffLoad));
                }
            }
        }

        /// <summary>
        /// Adds the indicator synchronously and then starts the search, which removes it once the
        /// list arrives or the request fails.
        /// </summary>
        public OffLoad()
        {
            InitializeComponent();

            DeviceDisplay.KeepScreenOn = true;

            Utility.Utility.EnableActivityIndicator(gContent, Utility.Utility.actionType.Add);
            SearchOffLoadjobs(Utility.Utility.UserKey, Utility.Utility.TransactionNumber);
        }

        /// <summary>
        /// Opens the page already inserting the given barcode; InsertOffLoadjob shows its own
        /// indicator and reloads the list afterwards.
        /// </summary>
        public OffLoad(string barCode)
        {
            InitializeComponent();

            DeviceDisplay.KeepScreenOn = true;

            InsertOffLoadjob(Utility.Utility.UserKey, barCode, Utility.Utility.TransactionNumber);
        }

        void btnScanBox_Clicked(object sender, EventArgs e)
        {
            // The main page is replaced rather than pushed, so there is no back stack to this
            // page; the scanner is told it is scanning for a job off-load.
            Application.Current.MainPage = new NavigationPage(new ScanBarcode(Utility.OffLoad.OffLoadType.Job));
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press after the screen lock is released and the
            // dashboard is set as the main page.
            base.OnBackButtonPressed();     
            DeviceDisplay.KeepScreenOn = false;
            Application.Current.MainPage = new NavigationPage(new DashBoard());
            return true;
        }

        void btnOffLoad_Clicked(object sender, EventArgs e)
        {
            // Null or empty text shows an alert without any network call.
            if (!string.IsNullOrEmpty(txtbarCode.Text))
            {
                InsertOffLoadjob(Utility.Utility.UserKey, txtbarCode.Text, Utility.Utility.TransactionNumber);
            }
            else
            {
                DisplayAlert("Alert!", "Please scan or input box number", "Ok");
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it; all failures are caught here and
        /// reported with a generic alert.
        /// </summary>
        private async void InsertOffLoadjob(string userKey, string barCode, string transactionNumber)
        {
            try
            {
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);

                // The JSON body also carries the off-load type and number held in Utility.Utility,
                // not just the barcode.
                StringContent objReq = new StringContent(JsonConvert.SerializeObject(new OffLoadjobInsert() { Credentials = userKey, TransactionNumber = transactionNumber, BarCode = barCode, OffLoadType = Utility.Utility.OffLoadType, OffLoadNumber = Utility.Utility.OffLoadNumber }), Encoding.UTF8, "application/json");

                var response = await Utility.Utility.HttpClient.PostAsync(Utility.Utility.HotName + "/CQWebAPI/OffLoad/InsertOffLoadJob", objReq);

                // Result blocks until the body is read, and the body is parsed as a MessageModel
                // whatever the HTTP status.
                MessageModel objResult = JsonConvert.DeserializeObject<MessageModel>(response.Content.ReadAsStringAsync().Result);       
               
                // Not awaited, so the refresh runs alongside the alert below; it also removes the
                // indicator when it finishes.
                SearchOffLoadjobs(userKey, Utility.Utility.TransactionNumber);

                // Any code other than "SUC" shows the server's own description.
                if (objResult.MessageCode != "SUC")
                {
                    await DisplayAlert("Alert!", objResult.MessageDescription, "Ok");
                }

                // The input is cleared for the next scan whether the server accepted the box or
                // not.
                txtbarCode.Text = string.Empty;
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Something went wrong. Please scan again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
        }

        private async void SearchOffLoadjobs(string userKey, string transactionNumber)
        {
            try
            {
                // Credentials and transaction number are concatenated into the query string as
                // they are.
                var json = await Utility.Utility.HttpClient.GetStringAsync(Utility.Utility.HotName + "/CQWebAPI/OffLoad/SearchOffLoadJob?credentials=" + userKey + "&transactionNumber=" + transactionNumber);

                ObservableCollection<OffLoadModel> objResult = JsonConvert.DeserializeObject<ObservableCollection<OffLoadModel>>(json);

                // Stored globally so the Complete confirmation can quote how many boxes were
                // recorded.
                Utility.Utility.BoxesScannedCount = objResult.Count;

                listViewScannedjobs.ItemsSource = objResult;
                // The Complete panel appears only when at least one job is recorded; three jobs
                // show it, zero hide it.
                if (objResult.Count > 0)
                {
                    slComplete.IsVisible = true;
                }
                else
                {
                    slComplete.IsVisible = false;
                }

                // Removes the indicator added by the constructor or by the insert or delete that
                // triggered this refresh.
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Something went wrong. Please scan again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
        }

        private async void DeleteOffLoadjob(string userKey, string offLoadJobId)
        {
            try
            {
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);

                var json = await Utility.Utility.HttpClient.GetStringAsync(Utility.Utility.HotName + "/CQWebAPI/OffLoad/DeleteOffLoadJob?credentials=" + userKey + "&offLoadJobId=" + offLoadJobId);

                MessageModel objResult = JsonConvert.DeserializeObject<MessageModel>(json);

                // On the normal path the indicator is removed by this refresh, not by this method.
                SearchOffLoadjobs(userKey, Utility.Utility.TransactionNumber);

                if (objResult.MessageCode != "SUC")
                {
                    await DisplayAlert("Alert!", objResult.MessageDescription, "Ok");
                }
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Something went wrong. Please delete again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
        }

        private async void CompleteOffLoad(string userKey, string transactionNumber)
        {
            try
            {
                 await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);             

                // IsBusy is set alongside the indicator and cleared on both the success and the
                // failure path.
                this.IsBusy = true;

                // Signature is null here, so this path completes without a signature; btnCompSign
                // leads to the signature page instead.
                ByteArrayContent objReq = Utility.Utility.GetContent(new OffLoadComplete() { Credentials = userKey, TransactionNumber = transactionNumber, Signature = null });

                var response = await Utility.Utility.HttpClient.PutAsync(Utility.Utility.HotName + "/CQWebAPI/OffLoad/CompleteOffLoad", objReq);

                // Only status 200 counts as success; any other status shows a generic alert and
                // keeps the user on this page.
                if (response.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    await DisplayAlert("Alert", "Successfully completed.", "Ok");
                    DeviceDisplay.KeepScreenOn = false;

                    Application.Current.MainPage = new NavigationPage(new DashBoard());
                }
                else
                {
                    await DisplayAlert("Alert", "Something went wrong. Please try again.", "Ok");
                }

                this.IsBusy = false;
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Something went wrong. Please try again.", "Ok");
                this.IsBusy = false;
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);

            }
        }

        public async void Delete(object Sender, EventArgs args)
        {
            // Assumes the sender is a Button whose CommandParameter is an OffLoadModel; the id is
            // sent to the server as a string.
            Button button = (Button)Sender;
            OffLoadModel offLoadjob = (OffLoadModel)button.CommandParameter;
            bool answer = await DisplayAlert("Confirmation", "Are you sure you want to delete the " + offLoadjob.JobNumber + " box?", "Yes", "No");

            if (answer == true)
            {
                DeleteOffLoadjob(Utility.Utility.UserKey, Convert.ToString(offLoadjob.OffLoadId));
            }
        }

        private async void btnComplete_Clicked(object sender, EventArgs e)
        {
            // The count comes from the most recent list refresh.
            bool answer = await DisplayAlert("Confirmation", "Are you sure you want to complete " + Utility.Utility.BoxesScannedCount + " Boxes?", "Yes", "No");

            if (answer == true)
            {
                CompleteOffLoad(Utility.Utility.UserKey, Utility.Utility.TransactionNumber);
            }
        }

        private void btnCompSign_Clicked(object sender, EventArgs e)
        {
            // Replaces the main page with the signature capture page, leaving this page's state
            // behind.
            Application.Current.MainPage = new NavigationPage(new SignOnGlass());
        }

    }
}
