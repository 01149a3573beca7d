using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    /// <summary>
    /// Clients ("Mandanten") for the login: the ones the connector server offers and the ones
    /// stored in the local database.
    /// </summary>
    public class ClientDataService : BaseDataService
    {
        #region Services

        private readonly IHttpRequestService _httpRequestService;

        #endregion

        public ClientDataService(LogService logService, IDbService dbService, IHttpRequestService httpRequestService) : base(logService, dbService)
        {
            _httpRequestService = httpRequestService;
        }

        /// <summary>
        /// Clients stored in the local database. Never null: a failed query is logged and gives an
        /// empty list.
        /// </summary>
        public async Task<List<Client>> GetClientsAsync()
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => database.Table<Client>().ToListAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return new List<Client>();
        }

        /// <summary>
        /// Asks the connector server for the clients offered for login
        /// (GET /api/ClientsForLogin, Bearer). The server's client id becomes both Id and
        /// GarrilixId, because the login keeps the chosen client's Id as App.clientId. Never null:
        /// no token, a status other than OK or an error give an empty list.
        /// </summary>
        public async Task<List<Client>> GetGarrilixMobileClients()
        {
            var result = new List<Client>();

            try
            {
                var httpClientUrl = _httpRequestService.GarrilixConnectorUrl;
                if (string.IsNullOrEmpty(httpClientUrl))
                    return result;

                using (HttpClient httpClient = new HttpClient(new HttpClientHandler(), true))
                {
                    httpClient.BaseAddress = new Uri(httpClientUrl);
                    var accessToken = await _httpRequestService.GetAccessToken();

                    if (!string.IsNullOrEmpty(accessToken))
                    {
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        var response = await httpClient.GetAsync("/api/ClientsForLogin");

                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var content = await response.Content.ReadAsStringAsync();
                            var clientModels = JsonConvert.DeserializeObject<List<ClientModel>>(content);
                            if (clientModels != null)
                            {
                                result = clientModels.Select(i => new Client
                                {
                                    Id = i.Id,
                                    GarrilixId = i.Id,
                                    Name = i.Name,
                                    Description = i.Description,
                                    Info = i.Info,
                                    ForeignId = i.ForeignId
                                }).ToList();
                            }
                        }
                        else
                        {
                            await _logService.WriteLogAsync("GetGarrilixMobileClients", "StatusCode = " + response.StatusCode, Enums.LogLevel.Error);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }

            return result;
        }
    }
}
