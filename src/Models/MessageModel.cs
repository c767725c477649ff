/*
 * Holds a message code together with its human-readable description text.
 */
namespace CQDelivery.Models
{
    public class MessageModel
    {
        public string MessageCode { get; set; }
        public string MessageDescription { get; set; }
    }
}
