/*
 * Defines a listed off-load record and the payload that adds a scanned barcode to an off-load
 * transaction of a given type.
 */
using System;
using Xamarin.Forms;
using CQDelivery.Utility;

namespace CQDelivery.Models
{
    public class OffLoadModel
    {
        public int OffLoadId { get; set; }
        public int JobId { get; set; }

        /// <summary>
        /// Always derived from JobId, e.g. JobId 42 gives "J:42"; assignments are ignored.
        /// </summary>
        public string JobNumber { get { return "J:" + JobId.ToString(); } set { } }
        public int OparatorId { get; set; }
        public string TransactionNumber { get; set; }
        public DateTime OffLoadDate { get; set; }
    }

	public class OffLoadjobInsert
	{
		public string Credentials { get; set; }
		public string TransactionNumber { get; set; }
		public string BarCode { get; set; }
		public  OffLoad.OffLoadType OffLoadType { get; set; }
		public string OffLoadNumber { get; set; }
	}
}
