using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
	public class BarcodeDataService : BaseDataService
	{
		#region VARIABLES

		IHttpRequestService _httpRequestService { get; }
		#endregion

		public BarcodeDataService(LogService logService, IDbService dbService, IHttpRequestService httpRequestService) : base(logService, dbService)
		{
			_httpRequestService = httpRequestService;
		}
        /// <summary>
        /// Methode überträgt den Barcode über den Barcodesearch an den Client
        /// </summary>
		public async Task<TransferResult> PutBarcodeAsync(BarcodeSearchModel model)
		{
			// Success starts true and is cleared when a 200 response carries "<Error>", or on an
			// empty token, a non-200 status or an exception.
			var returnValue = new TransferResult();
			returnValue.Success = true;

			try
			{
                string connectorUrl = _httpRequestService.GarrilixConnectorUrl;
				var httpClientHandler = new HttpClientHandler();
				using (HttpClient httpClient = new HttpClient(httpClientHandler))
				{
					httpClient.BaseAddress = new Uri(connectorUrl);

					var accessToken = await _httpRequestService.GetAccessToken();

					// With an empty access token no request is sent and the result is
					// marked as failed, without an ErrorString.
					if (accessToken != string.Empty)
					{
						httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

						var url = "/api/BarcodeSearch";

						var jsonString = JsonConvert.SerializeObject(model);

						var content = new ByteArrayContent(Encoding.UTF8.GetBytes(jsonString));
						content.Headers.ContentType = new MediaTypeHeaderValue("application/json");

						// This sets the process-wide protocol setting for every later connection
						// in the app, not only this request.
						ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
						HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(url, content);

						if (httpResponseMessage.StatusCode == HttpStatusCode.OK)
						{
							var resultStr = await httpResponseMessage.Content.ReadAsStringAsync();
							// The server answers with the same model type; its ReturnMessage
							// carries the outcome text.
							var barcodeSearchResult = JsonConvert.DeserializeObject<BarcodeSearchModel>(resultStr);

                            returnValue.ErrorString = barcodeSearchResult.ReturnMessage;
							// Success is decided by the "<Error>" marker inside the message text,
							// not by the HTTP status.
							if (!string.IsNullOrEmpty(barcodeSearchResult.ReturnMessage) && barcodeSearchResult.ReturnMessage.Contains("<Error>"))
							{
								
								returnValue.Success = false;
							}

							
						}
						else
						{
							returnValue.Success = false;
							returnValue.ErrorString = "Übertragung nicht erfolgreich \n" + httpResponseMessage.StatusCode.ToString();
						}
					}
					else
					{
						returnValue.Success = false;
					}
				}
			}
			catch (Exception e)
			{
				// Exceptions are logged and swallowed; callers see a failed returnValue without an
				// ErrorString, which the order search would read as XML.
				returnValue.Success = false;
				await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\BarcodeDataService.cs");
			}
			return returnValue;
		}
	}
}
