/*
 * Exposes a delete command for off-load rows, bound from the view.
 */
using System.Net.Http;
using System.Windows.Input;
using CQDelivery.Models;
using CQDelivery.Utility;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CQDelivery.ViewModels
{
    public class OffLoadViewModel
    {
        public OffLoadViewModel()
        {

        }

        public ICommand DeleteJobCommand
        {
            // Each get builds a new Command; its parameter must be an OffLoadModel, or the cast
            // throws when executed.
            get { return new Command((e) => { var tempId = ((OffLoadModel)e).OffLoadId; }); }
        }
    }
}
