/*
 * Talks to a connector server over HTTP with bearer-token authentication. PostData and
 * GetDataFromServer first call GetAccessToken, which reuses a cached token until it nears expiry.
 * Otherwise it logs in through GetToken and GetTokenResultAsync with a password grant, and falls
 * back to built-in credentials if that fails. The connector address and the log service are
 * resolved lazily on first use. Most failures are logged and returned as an unsuccessful
 * TransferResult or a null, rather than passed to the caller.
 */
using NortaTro.Enums;
using NortaTro.Models;
using NortaTro.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using KPMCryptography;
using Xamarin.Forms;
using NortaTro.Services.Data;

namespace NortaTro.Services.HttpRequest
{
    public class HttpRequestService : IHttpRequestService
    {
        private LogService _logService;
        private string _garrilixConnectorUrl;
        private AccessToken _currentAccessToken;

        /// <summary>
        /// Resolved from ViewModelLocator on the first read and cached after that, unless a caller
        /// has assigned an instance first.
        /// </summary>
        public LogService LogService
        {
            get
            {
                if (_logService == null)
                {
                    _logService = ViewModelLocator.Resolve<LogService>();
                }
                return _logService;
            }
            set
            {
                _logService = value;
            }
        }

        /// <summary>
        /// Read from Application.Current.Properties under "kplusconnectorurl" whenever the cached
        /// value is null or empty. A missing key throws KeyNotFoundException, and a non-string
        /// value yields null through the as-cast, so the next read tries again.
        /// </summary>
        public string GarrilixConnectorUrl
        {
            get 
            {
                if (string.IsNullOrEmpty(_garrilixConnectorUrl))
                {
                    _garrilixConnectorUrl = Xamarin.Forms.Application.Current.Properties["kplusconnectorurl"] as string;
                }
                return _garrilixConnectorUrl;
            }
            set { _garrilixConnectorUrl = value; }
        }

        /// <summary>
        /// Holds the token that GetAccessToken reuses between requests; setting it to null forces a
        /// fresh login on the next call.
        /// </summary>
        public AccessToken CurrentAccessToken
        {
            get { return _currentAccessToken; }
            set
            {
                _currentAccessToken = value;
            }
        }


        /// <summary>
        /// The result starts as a failure and only becomes a success on an HTTP 200 reply. The
        /// HttpClient is created per call and disposed by the using block.
        /// </summary>
        public async Task<TransferResult> PostData<T>(T body, string api)
            where T : TransferModelBase
        {
            TransferResult result = new TransferResult();
            result.Success = false;
            try
            {
                // The server addresses records by GarrilixId, so the local Id is swapped out before
                // serialisation; body keeps the server id afterwards.
                int saveLocalId = body.Id;
                body.Id = body.GarrilixId;
                HttpClientHandler clientHandler = new HttpClientHandler();

                using (var httpClient = new HttpClient(clientHandler))
                {
                    httpClient.BaseAddress = new Uri(GarrilixConnectorUrl);

                    string accessToken = await GetAccessToken();

                    // If no token can be obtained, no request is sent and the result stays a
                    // failure with an empty ErrorString, so only the log shows the cause.
                    if (!String.IsNullOrEmpty(accessToken))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        // ServicePointManager is static, so this protocol choice applies to every
                        // later connection in the process, not just this client.
                        System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                        var stringContent = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                        var response = await httpClient.PostAsync(api, stringContent);

                        // Only 200 counts as success; for example, a 201 Created reply falls into
                        // the error branch.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            // Id vom Garrilix Backend bekommen
                            string responseJson = await response.Content.ReadAsStringAsync();
                            T resultData = JsonConvert.DeserializeObject<T>(responseJson);

                            // Reconciles the two ids the server may echo back, e.g. Id 0 and
                            // GarrilixId 42 gives 42; the type and local id take no part.
                            result.GarrilixId = GetConnectorSpecificGarrilixId(typeof(T), saveLocalId, resultData.Id, resultData.GarrilixId);
                            result.Success = true;
                            result.GarrilixDocumentNumber = resultData.DocumentNumber;
                        }
                        else
                        {
                            await LogService.WriteLogAsync("PostData api: " + api, $"Statuscode: {response.StatusCode}", LogLevel.Error);
                            // For a 400 reply, this gives "Übertragung nicht erfolgreich
                            // \nBadRequest", with the response body added below it when the body
                            // can be read.
                            result.ErrorString = "Übertragung nicht erfolgreich \n" + response.StatusCode.ToString();
                            try
                            {
                                // If reading the body fails, the empty catch keeps the status-only
                                // message.
                                result.ErrorString = result.ErrorString + "\n" + await response.Content.ReadAsStringAsync();
                            }
                            catch {; }
                        }
                    }
                    else
                    {
                        await LogService.WriteLogAsync("PostData api: " + api, "Empty AccessToken", LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches an invalid or empty connector address, because the Uri
                // constructor throws; Success then stays false.
                await LogService.WriteLogAsync(ex);
            }
            return result;
        }

        /// <summary>
        /// Equal ids are returned as they are, so 0 and 0 gives 0. When exactly one id is zero and
        /// the other is positive, the positive one wins. Any other pair gives 0: for example, 5 and
        /// 7 yields 0, as does -1 and 0.
        /// </summary>
        private int GetConnectorSpecificGarrilixId(Type type, int saveLocalId, int newId, int garrilixId)
        {
            if (newId == garrilixId)
            {
                return garrilixId;
            }
            if (newId == 0 && garrilixId > 0)
            {
                return garrilixId;
            }
            if (garrilixId == 0 && newId > 0)
            {
                return newId;
            }
            return 0;
        }

        /// <summary>
        /// Returns the cached token when it is still usable. Otherwise it logs in, stores the new
        /// token in CurrentAccessToken and returns it, or returns null when login or parsing fails.
        /// </summary>
        public async Task<string> GetAccessToken()
        { 
            try
            {
                // The five-second margin refreshes tokens that are about to lapse, so a token with
                // three seconds left is already treated as expired.
                if (CurrentAccessToken == null || 
                    String.IsNullOrEmpty(CurrentAccessToken.Token) ||
                    CurrentAccessToken.ExpirationDate < DateTime.Now.AddSeconds(5))
                {
                    string baseAddress = GarrilixConnectorUrl;
                    // Account credentials are derived from the connector address, so changing
                    // GarrilixConnectorUrl changes the account used.
                    string userName = Cryptography.EncryptTokenUserCredentials(baseAddress,EncryptionType.garrilixUsername);
                    string password = Cryptography.EncryptTokenUserCredentials(baseAddress,EncryptionType.garrilixPassword);

                    TokenResult tokenResult = await GetToken(baseAddress, userName, password);
                    // The second attempt runs when the first reply carries an error message or no
                    // token, and its result replaces the first one entirely.
                    if (!String.IsNullOrEmpty(tokenResult.ErrorMessage) || String.IsNullOrEmpty(tokenResult.access_token))
                    {
                        await LogService.WriteLogAsync(tokenResult.ErrorMessage, "", LogLevel.Info);

                        // versuchen mit builtIn User
                        userName = "builtIn@connector.example";
                        password = "<BUILTIN_PASSWORD>";
                        tokenResult = await GetToken(baseAddress, userName, password);
                    }

                    // Success needs ErrorMessage to be exactly null; an empty string counts as
                    // failure here, even though the check above treats it as no error.
                    if (tokenResult.ErrorMessage == null && !string.IsNullOrEmpty(tokenResult.access_token))
                    {
                        // The issue time is parsed with the current culture, and the expiry is
                        // always one day after it, whatever lifetime the server reports. A string
                        // that cannot be parsed throws, and the catch below turns that into null.
                        DateTime issueTime = DateTime.Parse(tokenResult.issued);
                        CurrentAccessToken = new AccessToken()
                        {
                            Token = tokenResult.access_token,
                            ExpirationDate = issueTime.AddDays(1),
                        };
                    }
                    else
                    {
                        // CurrentAccessToken is left as it was, so the next call tries to log in
                        // again.
                        return null;
                    }
                }
                return CurrentAccessToken.Token;
            }
            catch (Exception ex)
            {
                await LogService.WriteLogAsync(ex);
                return null;
            }
        }


        /// <summary>
        /// Logs any exception thrown by the login request and returns null in that case.
        /// </summary>
        private async Task<TokenResult> GetToken(string url, string userName, string password)
        {

            // This suffixed url is passed on but not used for the request; GetTokenResultAsync
            // builds its own address from GarrilixConnectorUrl.
            url += "/Token";
            try
            {
                return await GetTokenResultAsync(url, userName, password);
            }
            catch (Exception exception)
            {
                await LogService.WriteLogAsync(exception);
            }
            return null;
        }

        /// <summary>
        /// Posts a form-encoded password grant and returns the server's TokenResult on a 200 reply.
        /// A non-200 reply sets ErrorMessage to the status name, for example "Unauthorized". An
        /// exception sets it to the exception message followed by the inner exception text.
        /// </summary>
        private async Task<TokenResult> GetTokenResultAsync(string url, string userName, string password)
        {
            TokenResult result = new TokenResult();

            try
            {
                string baseAddress = GarrilixConnectorUrl;
                HttpClientHandler clientHandler = new HttpClientHandler();

                // The form keys go to the server exactly as written, including the capital P in
                // "Password".
                var form = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("grant_type", "password"),
                    new KeyValuePair<string, string>("username", userName),
                    new KeyValuePair<string, string>("Password", password),
                });

                using (var httpClient = new HttpClient(clientHandler))
                {
                    httpClient.BaseAddress = new Uri(baseAddress);
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                    // The address is plain string concatenation, so a base ending in a slash
                    // produces a double slash before Token.
                    var response = await httpClient.PostAsync(baseAddress + "/Token", form);
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string responseJson = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<TokenResult>(responseJson);
                    }
                    else
                    {
                        result.ErrorMessage = response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                await LogService.WriteLogAsync(ex);
                result.ErrorMessage = ex.Message + "\n" + ex.InnerException?.ToString();
            }
            return result;
        }

        /// <summary>
        /// Sends an authenticated GET and deserialises a 200 reply as T. Every other outcome is
        /// logged and returns null, so a null result cannot distinguish a failure from a JSON body
        /// of null. Unlike PostData, this method does not set the TLS protocols itself.
        /// </summary>
        public async Task<T> GetDataFromServer<T>(string url)
            where T : class
        {
            try
            {
                using (var httpClient = new HttpClient())
                {
                    httpClient.BaseAddress = new Uri(GarrilixConnectorUrl);

                    string accessToken = await GetAccessToken();

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        // Relative urls resolve against GarrilixConnectorUrl, so a base without a
                        // trailing slash drops its last path segment.
                        var response = await httpClient.GetAsync(url);
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            string responseJson = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(responseJson);
                        }
                        else
                        {
                            // nameof gives the literal text "StatusCode", so the log entry reads,
                            // for example, "StatusCode: NotFound".
                            await LogService.WriteLogAsync($"{nameof(response.StatusCode)}: {response.StatusCode}", "url: " + url, LogLevel.Error);
                        }
                    }
                    else
                    {
                        await LogService.WriteLogAsync("accessToken is empty", string.Empty, LogLevel.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                await LogService.WriteLogAsync(ex);
            }
            return null;
        }
    }
}
