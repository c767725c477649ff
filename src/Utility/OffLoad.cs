using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;
using CQDelivery.Models;
using System.Net.Http;
using System.Net.Http.Headers;
using CQDelivery.Views;

namespace CQDelivery.Utility
{
    public static class OffLoad
    {

        /// <summary>
        /// Fetches or creates the transaction number, stores the type globally and opens the
        /// offload page.
        /// </summary>
        public static async Task OffLoadTruck(OffLoadType type, Grid gContent)
        {
            try
            {
                await Utility.EnableActivityIndicatorAsync(gContent, Utility.actionType.Add);

                // Stays empty only if the request throws before a value is chosen.
                string tempNumber = string.Empty;

                //compose url for getting transaction number
                var getNumberUrl = Utility.HotName + "/CQWebAPI/OffLoad/GetTransactionNumber?credentials=" + Utility.UserKey;

                //Get transaction number, "None" if there is no record
                string response = JsonConvert.DeserializeObject<string>(await Utility.HttpClient.GetStringAsync(getNumberUrl));

                //if there is no record get number
                if (response == "None")
                {
                    //Get new random transaction number
                    tempNumber = "TRN" + Utility.RandomNumber(1, 1000000);
                }

                else
                {
                    //use the returned transaction number
                    tempNumber = response;
                }

                //Save transaction number to global property for using another pages
                Utility.TransactionNumber = tempNumber;
                // Stored beside the transaction number so later pages read both from Utility.
                Utility.OffLoadType = type;

                // Set before the indicator is removed, so the removal targets the grid of the
                // replaced page.
                Application.Current.MainPage = new NavigationPage(new CQDelivery.Views.OffLoad());

                await Utility.EnableActivityIndicatorAsync(gContent, Utility.actionType.Delete);

            }
            catch (Exception ex)
            {
                await Utility.EnableActivityIndicatorAsync(gContent, Utility.actionType.Delete);
                // Rethrown to the caller after clearing the indicator.
                throw ex;
            }
        }

        public enum OffLoadType
        {
            Order,
            Job,
            Shipment,
            Invoice
        }

    }
}
