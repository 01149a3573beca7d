using System.Threading.Tasks;
using NortaTro.Models;

namespace NortaTro.Services.HttpRequest
{
    /// <summary>
    /// Talks to the Garrilix connector server: base address, bearer token and JSON uploads.
    /// </summary>
    public interface IHttpRequestService
    {
        string GarrilixConnectorUrl { get; set; }

        Task<string> GetAccessToken();

        Task<TransferResult> PostData<T>(T body, string api) where T : TransferModelBase;
    }
}
