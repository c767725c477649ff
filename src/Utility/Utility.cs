/*
 * Keeps static properties that the pages share (the API address, the HTTP client, and the current
 * user's session and off-load state), next to small helpers: a shared random source, a toggle for
 * a busy indicator laid over a grid, a stream reader, and a JSON body builder for HTTP posts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CQDelivery.Utility
{
    /// <summary>
    /// Settings and state shared by the pages, and the helpers they call.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// Base address of the web API; by default the web API stand-in on this machine.
        /// </summary>
        public static string HotName { get; set; } = "http://localhost:5080";
        /// <summary>
        /// Settable so a host can swap in a client with its own handler; the console host replaces
        /// it before it creates the app.
        /// </summary>
        public static HttpClient HttpClient { get; set; } = new HttpClient();
        public static string UserKey { get; set; }
        public static string TransactionNumber { get; set; }
        public static string OffLoadNumber { get; set; }
        public static OffLoad.OffLoadType OffLoadType { get; set; }
        public static int BoxesScannedCount { get; set; }

        static readonly Random random = new Random();

        public static int RandomNumber(int min, int max)
        {
            // Random.Next excludes max, so RandomNumber(1, 10) gives 1 to 9, and min equal to max
            // gives min.
            return random.Next(min, max);
        }

        public enum actionType
        {
            Add,
            Delete
        }

        /// <summary>
        /// Add lays one running indicator over the grid's content; Delete takes it away again.
        /// </summary>
        public static void EnableActivityIndicator(Grid gContent, actionType type)
        {
            // Looks for an existing indicator first, so a second Add still leaves only one, and a
            // Delete with none on the grid does nothing.
            var indicator = gContent.Children.OfType<ActivityIndicator>().FirstOrDefault();
            if (type == actionType.Add && indicator == null)
            {
                gContent.Children.Add(new ActivityIndicator() { IsRunning = true });
            }
            else if (type == actionType.Delete && indicator != null)
            {
                gContent.Children.Remove(indicator);
            }
        }

        /// <summary>
        /// Does the work at once on the caller's thread and hands back a task that is already
        /// complete.
        /// </summary>
        public static Task EnableActivityIndicatorAsync(Grid gContent, actionType type)
        {
            EnableActivityIndicator(gContent, type);
            return Task.CompletedTask;
        }

        public static byte[] ReadToEnd(Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static ByteArrayContent GetContent(object value)
        {
            // Json.NET serializes the value to a string, which is sent as UTF-8 bytes; the content
            // type header marks the body as JSON for the server.
            var content = new ByteArrayContent(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return content;
        }
    }
}
