/*
 * Logs a user in: the name and password are joined, encrypted and sent to a web API, which replies
 * with a message code. A success code stores the encrypted value in shared Utility state and
 * replaces the app root with the dashboard inside a navigation page.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using CQDelivery.Models;
using Xamarin.Essentials;
using Newtonsoft.Json;
using CQDelivery.Utility;
using CQDelivery.Security;

namespace CQDelivery
{
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public bool IsFullscreenLoading { get; set; }



        public MainPage()
        {
            InitializeComponent();
        }

        void btnLogin_Clicked(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(txtUserName.Text) && !string.IsNullOrEmpty(txtPassword.Text))
            {
                string key = "ENCRYPTION_KEY_PLACEHOLDER";
                // Joins the fields with a semicolon, so "user" and "pw" become "user;pw" before
                // encryption.
                string userKey = UserEncrypt.Encrypt(txtUserName.Text + ";" + txtPassword.Text, key);
                LogIn(userKey);
            }
            else
            {
                DisplayAlert("Error", "Please enter user name and password.", "Ok");
            }
        }
        /// <summary>
        /// This is async void, so callers cannot await it; exceptions inside are handled by the
        /// catch below.
        /// </summary>
        public async void LogIn(string userKey)
        {
            try
            {
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Add);
                var json = await Utility.Utility.HttpClient.GetStringAsync(Utility.Utility.HotName + "/CQWebAPI/User/AuthenticateUser?credentials=" + userKey);
                var userInfo = JsonConvert.DeserializeObject<MessageModel>(json);
                // Any code other than SUC counts as failure and shows the server's description.
                if (userInfo.MessageCode != "SUC")
                {
                    await DisplayAlert("Login Alert!", userInfo.MessageDescription, "Ok");
                }
                else
                {
                    Utility.Utility.UserKey = userKey;
                    App.Current.MainPage = new NavigationPage(new Views.DashBoard());
                }
                // The indicator is removed on both paths; the catch removes it too if any step
                // throws.
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
            catch (Exception)
            {
                await DisplayAlert("Error", "Something went wrong. Please try again.", "Ok");
                await Utility.Utility.EnableActivityIndicatorAsync(gContent, Utility.Utility.actionType.Delete);
            }
        }
        public void ShowPass(System.Object sender, System.EventArgs args)
        {
            txtPassword.IsPassword = !txtPassword.IsPassword;
        }
    }
}
