/*
 * Carries the credentials, transaction number, PNG signature bytes and receiver name sent to
 * complete an off-load.
 */
using CQDelivery.Utility;

namespace CQDelivery.Models
{
    public class OffLoadComplete
    {
        public string Credentials { get; set; }
        public string TransactionNumber { get; set; }
        public byte[] Signature { get; set; }
        public string ReceivedBy { get; set; }
    }
}
