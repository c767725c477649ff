/*
 * Declares asynchronous scan, list and delete operations over a job type, each reporting success
 * as a boolean.
 */
using CQDelivery.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CQDelivery.Utility;

namespace CQDelivery.Services
{
    public interface IDelivery<T>
    {
        Task<bool> ScanJobAsync(T Job);
        Task<bool> GetScannedJobsAsync(T Job);
        Task<bool> DeleteJobAsync(T Job);
    }
}
