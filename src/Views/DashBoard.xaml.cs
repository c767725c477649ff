/*
 * Dashboard page whose buttons start an offload or log out, passing settings through static
 * members of Utility.Utility rather than page arguments. A job offload runs in place on gContent;
 * order and invoice offloads record their type, then swap the root page for OrderNumber.
 */
using CQDelivery.Utility;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CQDelivery.Views
{
    [DesignTimeVisible(false)]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DashBoard : ContentPage
    {
        public DashBoard()
        {
            InitializeComponent();
        }

        private async void btnOffLoad_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The shared number is emptied first, so OffLoadTruck sees no value carried over
                // from an earlier offload.
                Utility.Utility.OffLoadNumber = String.Empty;
                await Utility.OffLoad.OffLoadTruck(Utility.OffLoad.OffLoadType.Job, gContent);
            }
            catch (Exception)
            {
                // Any failure shows one generic alert; in an async void handler an uncaught
                // exception would otherwise crash the app.
                await DisplayAlert("Error", "Something went wrong. Please try again.", "Ok");
            }
        }

        private async void tbiLogout_Clicked(object sender, EventArgs e)
        {
            var confirm = await DisplayAlert("Confirmation", "Are you sure you want Log out?", "Yes", "No");
            if (confirm)
            {
                // Replacing MainPage drops the whole navigation stack, so Back cannot return to
                // the dashboard.
                Application.Current.MainPage = new NavigationPage(new MainPage());
            }
        }

        private void btnOffLoadOrder_Clicked(object sender, EventArgs e)
        {
            // OrderNumber is built with no arguments, so the offload type must be stored in shared
            // state before navigating.
            Utility.Utility.OffLoadType = Utility.OffLoad.OffLoadType.Order;
            Application.Current.MainPage = new NavigationPage(new OrderNumber());
        }

        private void btnOffLoadInvoice_Clicked(object sender, EventArgs e)
        {
            Utility.Utility.OffLoadType = Utility.OffLoad.OffLoadType.Invoice;
            Application.Current.MainPage = new NavigationPage(new OrderNumber());
        }
    }
}
