using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.Services.Data;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;

namespace NortaTro.Services.Connection
{
    public class ConnectionService
    {
       private IHttpRequestService _httpRequestService;
        private LogService _logService;

        public ConnectionService(IHttpRequestService httpRequestService, LogService logService)
        {
            _httpRequestService = httpRequestService;
            _logService = logService;
        }

        /// <summary>
        /// A timeout of 0 means the app default, an empty url means the configured connector url,
        /// and checkAutomSetOfflineMode controls whether the offline state is reset and checked
        /// before the request.
        /// </summary>
        public async Task<ConnectionResult> CheckConnection(int timeOutSeconds = 0, string url = "", bool checkAutomSetOfflineMode = true)
        {
            var methodStart = DateTime.Now;
            ConnectionResult result = new ConnectionResult();

            try
            {
                //Reset Automatic Offline-Mode (for a new check...)
                if (checkAutomSetOfflineMode == true)
                    ConnectionState.TryResetAutomOfflineMode();  

                //If the Automatic Offline-Mode is set, return also false!
                if (ConnectionState.AnyOfflineModeIsActive() && checkAutomSetOfflineMode == true)
                {
                    result.IsConnectAble = false;
                    return result;
                }

                //If no url is set, use the one from settings
                if (string.IsNullOrEmpty(url))
                {
                    url = _httpRequestService.GarrilixConnectorUrl;                                     
                }

                //Remove all whitespaces from url to prevent UrlFormatError
                url = url.Trim().Replace(" ", "");

                //If Timeout isn't set, use the App standard connection Timeout
                if (timeOutSeconds == 0)
                {
                    timeOutSeconds = App.ConnectionTimeout;
                }

                result = await CheckConnectionAsync(url, timeOutSeconds);

                //Automatic Offline-Mode (Check should be executed? Is connection bad?)
                if (result.IsConnectAble == false && App.isFirstStart == false)
                {
                    ConnectionState.SetAutomOfflineMode();
                    await _logService.WriteLogAsync("", ConnectionState.GetAutomOfflineTimeInfo(), LogLevel.Info);
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            finally
            {
                await _logService.WriteLogAsync("Duration", "", timeSpan: DateTime.Now - methodStart);
            }

            return result;


        }

        private async Task<ConnectionResult> CheckConnectionAsync(string url, int timeOutSeconds)
        {
            var methodStart = DateTime.Now;
            ConnectionResult result = new ConnectionResult();


            try
            {
                // A trailing slash keeps the last path segment of the base address.
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }

                //Remove all whitespaces from url to prevent UrlFormatError
                url = url.Replace(" ", "");

                using (var httpClientHandler = new HttpClientHandler())
                using (var httpClient = new HttpClient(httpClientHandler, true)
                {
                    BaseAddress = new Uri(url),
                    Timeout = TimeSpan.FromSeconds(timeOutSeconds)
                })
                {
                    //request to test the connection
                    var Response = await httpClient.GetAsync("api/connstate");

                    //If request has no http-connection-error, read response

                    if (Response.StatusCode == HttpStatusCode.OK)
                    {
                        result = JsonConvert.DeserializeObject<ConnectionResult>(await Response.Content.ReadAsStringAsync());

                        //Mark the connection test as successful, if the apicontroller can connect to the garrilix mobile database
                        if (result.GarrilixMobileDBConnection)
                            result.IsConnectAble = true;
                    }
                    else //There is something with the http-connection
                    {
                        result.IsConnectAble = false;
                        result.ApiControllerConnection = false;
                        result.ApiControllerErrorString = Response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);

                result.IsConnectAble = false;
                result.OtherErrors = true;
                result.OtherErrorString = ex.Message;
            }
            finally
            {
                await _logService.WriteLogAsync("Duration", timeSpan: DateTime.Now - methodStart);
            }
            return result;
        }
    }

}
