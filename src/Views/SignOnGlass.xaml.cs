/*
 * Collects a receiver's name and drawn signature to close the current off-load transaction. Save
 * checks the name and pad, confirms the scanned box count, then sends the PNG signature with the
 * shared credentials and transaction number as a PUT to the CompleteOffLoad endpoint. A 200
 * response returns to the dashboard; a back press returns to the off-load page. The screen stays
 * awake from construction until a successful completion.
 */
using System;
using CQDelivery.Services;
using System.Net;
using System.Net.Http;
using CQDelivery.Utility;
using Xamarin.Essentials;
using CQDelivery.Models;

namespace CQDelivery.Views
{
    [Xamarin.Forms.Xaml.XamlCompilation(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class SignOnGlass : Xamarin.Forms.ContentPage
    {
        public SignOnGlass()
        {
            InitializeComponent();
            DeviceDisplay.KeepScreenOn = true;
        }

        /// <summary>
        /// Declared async void because it is an event handler; exceptions are caught inside so none
        /// escape to the caller.
        /// </summary>
        public async void Save(object sender, System.EventArgs eventArgs)
        {
            try
            {
                if (string.IsNullOrEmpty(txtName.Text))
                {
                    await DisplayAlert("Error", "Please enter name.", "Ok");
                    return;
                }
                if (Pad.IsBlank)
                {
                    await DisplayAlert("Error", "Signature required.", "Ok");
                    return;
                }

                // Only Yes proceeds; No leaves the page unchanged and never shows the indicator.
                if (await DisplayAlert("Confirmation", "Are you sure you want to complete " + Utility.Utility.BoxesScannedCount + " Boxes?", "Yes", "No"))
                {
                    // The indicator added here is removed on every later path, including the catch
                    // block.
                    await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);

                    //Get user credentials
                    var credentials = Utility.Utility.UserKey;

                   

                    var sigData = await Pad.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true);
                    
                    // Buffers the whole image stream into bytes so the signature can be embedded
                    // in the request body.
                    byte[] image = Utility.Utility.ReadToEnd(sigData);


                    //Content with parameter
                    ByteArrayContent content = Utility.Utility.GetContent(new OffLoadComplete() { Credentials = credentials, TransactionNumber = Utility.Utility.TransactionNumber, Signature = image, ReceivedBy = txtName.Text });

                    //http request with put action and object parameter
                    var response = await Utility.Utility.HttpClient.PutAsync(Utility.Utility.HotName + "/CQWebAPI/OffLoad/CompleteOffLoad", content);

                    //if request success
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        await DisplayAlert("Alert", "Successfully completed.", "Ok");
                        DeviceDisplay.KeepScreenOn = false;
                        // Replacing MainPage discards the navigation stack, so back cannot return
                        // to this signature page.
                        Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new DashBoard());
                    }
                    else
                        await DisplayAlert("Alert", "Something went wrong. Please try again.", "Ok");

                    await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);

                }

            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong. Please try again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
        }
        protected override bool OnBackButtonPressed()
        {
            base.OnBackButtonPressed();
            // Replaces the root page with a fresh off-load page instead of popping; returning true
            // marks the press as handled.
            Xamarin.Forms.Application.Current.MainPage = new Xamarin.Forms.NavigationPage(new OffLoad());
            return true;
        }
    }
}
