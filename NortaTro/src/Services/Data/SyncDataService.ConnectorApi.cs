/*
 * Pulls delivery notes or proofs of performance from the Garrilix connector and posts a database
 * schema to it, each time through a short-lived HttpClient that carries a bearer token from
 * _httpRequestService. GetGarrilixData picks the endpoint by the runtime type of its argument,
 * stores every received record and its children through SyncAddObject, then shows the counts in an
 * alert. PostGarrilixDatabaseSchema wraps the XML in a SyncModel and returns the server's
 * SyncModel on success. Both methods report through a TransferResult that starts out failed and
 * turns successful only once an OK response has been fully processed, and they log exceptions
 * rather than throw them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using NortaTro.Helpers;
using NortaTro.Models;
using NortaTro.Models.Interfaces;
using NortaTro.Services.HttpRequest;
using Newtonsoft.Json;
using Xamarin.Essentials;
using System.Net.Http;
using NortaTro.Enums;
using NortaTro.Data.Entities;
using System.Net.Http.Headers;
using System.Net;
using NortaTro.Services.Data.Transfer;
using NortaTro.ViewModels;
using System.Linq;
using NortaTro.Services.Dialog;

namespace NortaTro.Services.Data
{
	public partial class SyncDataService : BaseDataService
    {
        #region UCFSync
        //Wenn error != null -> Rückgabe SyncModel.ErrorMessage

        public async Task<TransferResult> GetGarrilixData(object typeModel)
        {
            // Success starts false, so an empty token, a non-OK status or a caught exception all
            // return a failed result; only the non-OK path sets ErrorString.
            TransferResult singleResult = new TransferResult();
            singleResult.Success = false;

            try
            {
                var baseAddress = _httpRequestService.GarrilixConnectorUrl;

                var handler = new HttpClientHandler();


                using (var http = new System.Net.Http.HttpClient(handler))
                {
                    http.BaseAddress = new Uri(baseAddress);

                    // When no token is available, no request is sent and the method falls through
                    // to return the failed result.
                    var accessToken = await _httpRequestService.GetAccessToken();
                    if (accessToken != string.Empty)
                    {
                        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                        // ServicePointManager is static, so this protocol choice applies to the
                        // whole process, not only to this HttpClient.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

                        string url = string.Empty;

                        // Only the argument's type matters here, and the same type test later
                        // decides how the JSON is deserialised; both queries carry _clientId and
                        // _garrilixStaffId.
                        if (typeModel is DeliveryNoteModel)
                            url = $"/api/DeliveryNotes/GetDeliveryNotes?clientId={_clientId}&staffId={_garrilixStaffId}";
                        else if (typeModel is ProofOfPerformanceModel)
                            url = $"/api/ProofOfPerformance/GetProofOfPerformances?clientId={_clientId}&staffId={_garrilixStaffId}";

                        
                        var result = await http.GetAsync(url);

                        // Only 200 counts as success; any other status, for example 404, gives the
                        // ErrorString "Übertragung nicht erfolgreich \nNotFound", built from the
                        // enum name.
                        if (result.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var json = await result.Content.ReadAsStringAsync();
                            // posCount totals the positions across all received documents; for
                            // example, two delivery notes with 3 and 2 positions give 5.
                            int posCount = 0;

                            if (typeModel is DeliveryNoteModel)
                            {
                                var deliveryNotes = JsonConvert.DeserializeObject<List<DeliveryNoteModel>>(json);
                                foreach (var item in deliveryNotes)
                                {
                                    // Each note is added before its positions, and each raw
                                    // position goes through PrepareDeliveryNotePositionModel
                                    // before it is added; if an exception is thrown partway, the
                                    // objects already added are not undone here.
                                    await SyncAddObject(item);
                                    posCount += item.Positions.Count;
                                    foreach (var p in item.Positions)
                                    {
                                        DeliveryNotePositionModel delNotPosModel = _transferDeliveryNote.PrepareDeliveryNotePositionModel(p);

                                        await SyncAddObject(delNotPosModel);
                                    }
                                }

                                // With the example above, the alert lists 2 delivery notes and 5
                                // positions.
                                await _dialogService.ShowAlertAsync("Lieferscheine: " + deliveryNotes.Count.ToString() + "\nPositionen: " + posCount.ToString(), "Elemente empfangen", "OK");
                            }
                            else if (typeModel is ProofOfPerformanceModel)
                            {
                                // Unlike delivery note positions, the positions and checklist
                                // assigns of a proof of performance are added as deserialised,
                                // without a preparation step, after the proof itself.
                                var proofsOfPerformance = JsonConvert.DeserializeObject<List<ProofOfPerformanceModel>>(json);
                                int assignCount = 0;
                                foreach (var item in proofsOfPerformance)
                                {
                                    posCount += item.Positions.Count;
                                    assignCount += item.ChecklistAssigns.Count;
                                    await SyncAddObject(item);
                                    foreach (var pos in item.Positions)
                                    {
                                        await SyncAddObject(pos);
                                    }
                                    foreach (var a in item.ChecklistAssigns)
                                    {
                                        await SyncAddObject(a);
                                    }
                                }
                                // assignCount is reported as "Zusatzinfos" beside the proof and
                                // position counts.
                                await _dialogService.ShowAlertAsync("Regieberichte: " + proofsOfPerformance.Count.ToString() + "\nPositionen: " + posCount.ToString() + "\nZusatzinfos: " + assignCount.ToString(), "Elemente empfangen", "OK");
                            }
                            // Success is set only after all objects are stored and the alert has
                            // been shown.
                            singleResult.Success = true;
                        }
                        else
                            singleResult.ErrorString = "Übertragung nicht erfolgreich \n" + result.StatusCode.ToString();
                    }
                }
            }
            catch (Exception exc)
            {
                // Any failure, including a deserialisation or storage error, is logged and
                // swallowed, so the caller sees Success false with no ErrorString.
                await _logService.WriteLogAsync(exc);
            }
            return singleResult;
        }


        /// <summary>
        /// Sends the schema XML for the client in App.clientId and hands back the server's reply in
        /// TransferResult.SyncModel when that reply carries no error message.
        /// </summary>
        public async Task<TransferResult> PostGarrilixDatabaseSchema(string xml)
        {
            TransferResult singleResult = new TransferResult();
            singleResult.Success = false;

            // The client id comes from App.clientId here, whereas GetGarrilixData uses the
            // _clientId field.
            int clientId = App.clientId;

            try
            {
                SyncModel syncRequest = new SyncModel();
                syncRequest.ClientId = clientId;
                syncRequest.DatabaseSchema = xml;

                

                var baseAddress = _httpRequestService.GarrilixConnectorUrl;

                var handler = new HttpClientHandler();


                using (var http = new System.Net.Http.HttpClient(handler))
                {
                    http.BaseAddress = new Uri(baseAddress);

                    var accessToken = await _httpRequestService.GetAccessToken();
                    if (accessToken != string.Empty)
                    {
                        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

                        string url = "/api/Sync";

                        var requestJson = JsonConvert.SerializeObject(syncRequest);
                        // The request body is the serialised SyncModel as UTF-8 bytes, with an
                        // explicit application/json content type.
                        var content = new ByteArrayContent(Encoding.UTF8.GetBytes(requestJson));
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;

                        var response = await http.PostAsync(url, content);

                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            string responseJson = await response.Content.ReadAsStringAsync();
                            SyncModel syncResponse = JsonConvert.DeserializeObject<SyncModel>(responseJson);

                            // An OK response can still fail: a non-empty ErrorMessage in the
                            // returned SyncModel is copied to ErrorString, and SyncModel is left
                            // unset.
                            if (string.IsNullOrEmpty(syncResponse.ErrorMessage))
                            {

                                singleResult.SyncModel = syncResponse;
                                singleResult.Success = true;
                            }
                            else
                            {
                                singleResult.ErrorString = syncResponse.ErrorMessage;
                                singleResult.Success = false;
                            }

                        }
                        else
                            singleResult.ErrorString = "Übertragung nicht erfolgreich \n" + response.StatusCode.ToString();
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions, such as an invalid base URL or unreadable response JSON, are logged,
                // and the failed result is returned.
                await _logService.WriteLogAsync(exc);
            }

            return singleResult;
        }


        #endregion
    }
}
