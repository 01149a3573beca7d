/*
 * Reads orders and their positions from the local database, and looks orders up by barcode through
 * the barcode service. Most queries run inside _dbService.AttemptAndRetry against the database
 * connection inherited from the base class. In every public method except the barcode lookup,
 * failures are caught, logged through _logService, and turned into null or an empty list instead
 * of being thrown. Orders are picked by their InternalState number. List results are converted to
 * OrderModel and passed through GetOrderModelsWithExistingDocuments, which flags the documents
 * already stored locally for each order. Two methods read the CustomerInternalState mobile setting
 * to widen which states are included.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class GetOrderDataService : BaseDataService
    {
        /// <summary>
        /// Set once in the constructor and used only by the barcode lookup to send the search.
        /// </summary>
        BarcodeDataService _barcodeDataService { get; }
        /// <summary>
        /// Used to read the CustomerInternalState setting in GetInternalOrdersAsync and
        /// GetFirstOrderAsync.
        /// </summary>
        MobileProfileDataService _mobileProfileDataService { get; }

        public GetOrderDataService(
            LogService logService,
            Database.IDbService dbService,
            MobileProfileDataService mobileProfileDataService,
            BarcodeDataService barcodeDataService) : base(logService, dbService)
        {
            _barcodeDataService = barcodeDataService;
            _mobileProfileDataService = mobileProfileDataService;
        }

        /// <summary>
        /// Returns the first order whose GarrilixId matches. It returns null both when nothing
        /// matches and when the query still fails after the retries, so callers cannot tell the two
        /// apart.
        /// </summary>
        public async Task<NortaTro.Data.Entities.Order> GetOrderByGarrilixIdAsync(int id)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.GarrilixId == id).FirstOrDefaultAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Exact comparison on DocumentNumber; like the GarrilixId lookup, a failed query is logged
        /// and gives null.
        /// </summary>
        public async Task<NortaTro.Data.Entities.Order> GetOrderByDocumentNumberAsync(string documentNumber)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.DocumentNumber == documentNumber).FirstOrDefaultAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Picks an order with InternalState 1. No ordering is applied, so if several rows have
        /// state 1 the database decides which one comes back. Null when none exists or the query
        /// fails.
        /// </summary>
        public async Task<NortaTro.Data.Entities.Order> GetDayBeginOrderAsync()
        {
            NortaTro.Data.Entities.Order order = null;

            try
            {
                order = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.InternalState == 1).FirstOrDefaultAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return order;
        }

        /// <summary>
        /// Same pattern as the state-1 lookup, for InternalState 2.
        /// </summary>
        public async Task<NortaTro.Data.Entities.Order> GetDayEndOrderAsync()
        {
            NortaTro.Data.Entities.Order order = null;

            try
            {
                order = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.InternalState == 2).FirstOrDefaultAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return order;
        }

        /// <summary>
        /// Same pattern again, for InternalState 3.
        /// </summary>
        public async Task<NortaTro.Data.Entities.Order> GetPauseOrderAsync()
        {
            NortaTro.Data.Entities.Order order = null;

            try
            {
                order = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.InternalState == 3).FirstOrDefaultAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return order;
        }

        /// <summary>
        /// Only valid orders with InternalState 4, sorted by DocumentNumber in descending order.
        /// </summary>
        public async Task<List<NortaTro.Data.Entities.Order>> GetTemplateOrders()
        {
            // Created up front so a failed query still returns an empty list, never null.
            List<NortaTro.Data.Entities.Order> orders = new List<NortaTro.Data.Entities.Order>();

            try
            {
                orders = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.InternalState == 4 && i.Valid == true).OrderByDescending(j => j.DocumentNumber).ToListAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            return orders;
        }

        /// <summary>
        /// Unlike the other public methods, this one has no exception handling, so an exception
        /// thrown by PutBarcodeAsync or by the XML parsing reaches the caller.
        /// </summary>
        public async Task<Models.BarcodeSearchReturnModel> GetOrderByBarcodeFromGarrilixAsync(string barcode)
        {
            // Client and staff ids come from the base class; ScanType "order" marks this as an
            // order search.
            Models.BarcodeSearchModel barcodeSearchModel = new Models.BarcodeSearchModel()
            {
                Barcode = barcode,
                ClientId = _clientId,
                ScanType = "order",
                StaffId = _garrilixStaffId
            };

            Models.TransferResult barcodeSearchResult = await _barcodeDataService.PutBarcodeAsync(barcodeSearchModel);
            Models.BarcodeSearchReturnModel returnModel = new Models.BarcodeSearchReturnModel();

            // The service's reply text arrives in ErrorString, and it is parsed as XML whenever it
            // is non-empty. The Error and Info fields inside it then decide what gets logged.
            if (!string.IsNullOrEmpty(barcodeSearchResult.ErrorString))
            {
                System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(Models.BarcodeSearchReturnModel));

                // XmlSerializer expects the root element to carry the type's name, so the reply's
                // root tag is renamed before parsing. Replace changes every occurrence of the text
                // "root" in the string.
                barcodeSearchResult.ErrorString = barcodeSearchResult.ErrorString.Replace("root", "BarcodeSearchReturnModel"); 

                System.IO.StringReader reader = new System.IO.StringReader(barcodeSearchResult.ErrorString);
                // DTDs are ignored and no resolver is set, so external references in the reply are
                // not fetched during parsing.
                System.Xml.XmlReaderSettings xmlSettings = new System.Xml.XmlReaderSettings
                {
                    DtdProcessing = System.Xml.DtdProcessing.Ignore,
                    XmlResolver = null
                };
                using (System.Xml.XmlReader xmlReader = System.Xml.XmlReader.Create(reader, xmlSettings))
                {
                    returnModel = serializer.Deserialize(xmlReader) as Models.BarcodeSearchReturnModel;
                }

                // The two checks are independent. A reply with both Error and Info set is logged
                // twice, each time with the full XML text.
                if (!string.IsNullOrEmpty(returnModel.Error))
                {
                    await _logService.WriteLogAsync("Error", barcodeSearchResult.ErrorString, Enums.LogLevel.Error);
                }
                if (!string.IsNullOrEmpty(returnModel.Info))
                {
                    await _logService.WriteLogAsync("Info", barcodeSearchResult.ErrorString, Enums.LogLevel.Info);
                }
            }

            // Success is taken from the transfer result whether or not XML was parsed. When
            // ErrorString is empty, the returned model carries only this flag.
            returnModel.Success = barcodeSearchResult.Success;
            return returnModel;
        }

        /// <summary>
        /// Same lookup as GetOrderByGarrilixIdAsync, but converted to an OrderModel and without the
        /// local-document flags. Null when not found or on failure.
        /// </summary>
        public async Task<Models.OrderModel> GetOrderModelByGarrilixId(int garrilixOrderId)
        {
            try
            {
                var orderEntity = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => i.GarrilixId == garrilixOrderId).FirstOrDefaultAsync());

                if (orderEntity != null)
                {
                    return new Models.OrderModel().ConvertFromEntity(orderEntity);
                }

                return null;
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Loads every order with its local-document flags, then keeps only InternalState 0 in
        /// memory and sorts by DocumentNumber ascending. GetOrdersAsync already turns a failed read
        /// into an empty list, so that case yields an empty list here as well.
        /// </summary>
        public async Task<List<Models.OrderModel>> GetAllOrdersAsync(bool forceRefresh = false)
        {
            try
            {
                var entities = await GetOrdersAsync();

                return entities.Where(i => i.InternalState == 0).OrderBy(d => d.DocumentNumber).ToList();
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        public async Task<List<Models.OrderModel>> GetOrdersAsync()
        {
            try
            {
                // Reads the whole Order table with no filter. The flagging step then loads four
                // more lists through other data services.
                var orders = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().ToListAsync());
                return await GetOrderModelsWithExistingDocuments(orders);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
            }

            // Reached only after a failure was logged.
            return new List<Models.OrderModel>();
        }

        /// <summary>
        /// Marks each order with flags showing whether a delivery note, proof of performance, docu
        /// or valid partial group exists locally for its GarrilixId. Each of the four sets is
        /// loaded once, so every order costs only list lookups, not extra queries.
        /// </summary>
        private async Task<List<Models.OrderModel>> GetOrderModelsWithExistingDocuments(IEnumerable<NortaTro.Data.Entities.Order> orders)
        {
            // These four services are resolved from the ViewModelLocator on each call rather than
            // injected through the constructor.
            var deliveryNoteDataService = ViewModels.Base.ViewModelLocator.Resolve<DeliveryNoteDataService>();
            var popDataService = ViewModels.Base.ViewModelLocator.Resolve<ProofOfPerformanceDataService>();
            var docuDataService = ViewModels.Base.ViewModelLocator.Resolve<DocuDataService>();
            var orderPartialGroupsDataService = ViewModels.Base.ViewModelLocator.Resolve<OrderPartialGroupDataService>();

            List<Models.OrderModel> orderModels = new List<Models.OrderModel>();

            List<NortaTro.Data.Entities.DeliveryNote> deliveryNotes = await deliveryNoteDataService.GetAllDeliveryNotes();
            List<int> delNoteGarrilixOrderIds = deliveryNotes.Select(i => i.GarrilixOrderId).ToList();

            List<NortaTro.Data.Entities.ProofOfPerformance> pops = await popDataService.GetAllProofsOfPerformance();
            List<int> popGarrilixOrderIds = pops.Select(i => i.GarrilixOrderId).ToList();

            // The arguments are passed through as given to the docu service.
            List<NortaTro.Data.Entities.Docu> docus = await docuDataService.GetAllDocus(0, true);
            List<int> docusGarrilixOrderIds = docus.Select(i => i.GarrilixOrderId).ToList();

            List<NortaTro.Data.Entities.OrderPartialGroup> orderPartialGroups = await orderPartialGroupsDataService.GetValidOrderPartialGroups();
            // Partial groups link to orders through OrderGarrilixId, while the other three use
            // GarrilixOrderId.
            List<int> orderPartialGroupsGarrilixOrderIds = orderPartialGroups.Select(i => i.OrderGarrilixId).ToList();

            // Every order is converted, including ones with none of the four documents; those
            // simply get all flags false.
            foreach (NortaTro.Data.Entities.Order order in orders)
            {
                var model = new Models.OrderModel().ConvertFromEntity(order);

                // Example: an order with GarrilixId 42 gets LocalExistingDeliveryNotes true if at
                // least one delivery note has GarrilixOrderId 42. List.Contains scans the whole
                // list, so the cost grows with the number of orders times the number of documents.
                model.LocalExistingDeliveryNotes = delNoteGarrilixOrderIds.Contains(model.GarrilixId);
                model.LocalExistingProofsOfPerformance = popGarrilixOrderIds.Contains(model.GarrilixId);
                model.LocalExistingDocus = docusGarrilixOrderIds.Contains(model.GarrilixId);
                model.LocalExistingOrderPartialGroups = orderPartialGroupsGarrilixOrderIds.Contains(model.GarrilixId);

                orderModels.Add(model);
            }

            return orderModels;
        }

        public async Task<List<Models.OrderModel>> GetInternalOrdersAsync()
        {
            try
            {
                var orders = new List<NortaTro.Data.Entities.Order>();

                // The setting is text; an empty value leaves customerInternalState at 0.
                var customerInternalStateSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.CustomerInternalState);

                int customerInternalState = 0;

                if (!string.IsNullOrEmpty(customerInternalStateSetting))
                {
                    // Convert.ToInt32 throws on non-numeric text such as "abc". The catch below
                    // then logs it and returns an empty list.
                    customerInternalState = Convert.ToInt32(customerInternalStateSetting);
                }

                // The branch is needed because InternalState >= 0 would match every non-negative
                // state. With the setting at 0, only states 1 and 3 are returned. With the setting
                // at 5, states 1, 3 and anything from 5 upward are returned, so 0, 2 and 4 are
                // left out.
                if (customerInternalState != 0)
                {
                    orders = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => (i.InternalState >= customerInternalState || i.InternalState == 1 || i.InternalState == 3)).OrderBy(d => d.DocumentNumber).ToListAsync());
                }
                else
                {
                    orders = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => (i.InternalState == 1 || i.InternalState == 3)).OrderBy(d => d.DocumentNumber).ToListAsync());
                }

                // Both branches end with the same flagging step, sorted by DocumentNumber
                // ascending.
                return await GetOrderModelsWithExistingDocuments(orders);
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return new List<Models.OrderModel>();
            }
        }

        public async Task<Models.OrderModel> GetFirstOrderAsync()
        {
            try
            {
                int customerInternalState = 0;
                // This instance is overwritten by the query result below.
                NortaTro.Data.Entities.Order order = new NortaTro.Data.Entities.Order();

                var customerInternalStateSetting = await _mobileProfileDataService.GetMobileSettingProfileSettingValue(Enums.SysMobileSettingEnum.CustomerInternalState);

                if (!string.IsNullOrEmpty(customerInternalStateSetting))
                {
                    customerInternalState = Convert.ToInt32(customerInternalStateSetting);
                }

                // Parentheses make this an OR across four cases: valid, visible state-0 orders, or
                // any state-1 or state-3 order, or any order at or above the customer internal
                // state. When the setting is empty or "0", that last term is not applied.
                order = await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.Order>().Where(i => (i.Valid && i.Visible & i.InternalState == 0) || i.InternalState == 1 || i.InternalState == 3 || (customerInternalState != 0 && i.InternalState >= customerInternalState)).OrderBy(d => d.DocumentNumber).FirstOrDefaultAsync());

                // Null when nothing matches. Otherwise the match with the lowest DocumentNumber is
                // converted.
                Models.OrderModel orderModel = null;
                if (order != null)
                {
                    orderModel = new Models.OrderModel().ConvertFromEntity(order);
                }

                return orderModel;
            }
            catch (Exception ex)
            {
                // Also reached when the setting is not a number, so a bad setting gives null
                // rather than an exception.
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Keeps only positions whose HeaderGarrilixId equals the order's GarrilixId and that are
        /// valid, not deleted and visible. It returns an empty list when none match but null when
        /// the query fails, so callers must handle both.
        /// </summary>
        public async Task<List<NortaTro.Data.Entities.OrderPos>> GetOrderPositionsByOrderGarrilixIdAsync(int orderGarrilixId)
        {
            try
            {
                return await _dbService.AttemptAndRetry(() => database.Table<NortaTro.Data.Entities.OrderPos>().Where(i => i.HeaderGarrilixId == orderGarrilixId && i.Valid && !i.Deleted && i.Visible).ToListAsync());
            }
            catch (Exception ex)
            {
                await _logService.WriteLogAsync(ex);
                return null;
            }
        }

        /// <summary>
        /// Synchronous variant: it goes through _dbService.GetItemByGarrilixId instead of a LINQ
        /// query wrapped in AttemptAndRetry, and logs with the blocking WriteLog. Null on failure.
        /// </summary>
        public NortaTro.Data.Entities.Order GetOrderByGarrilixId(int garrilixId)
        {
            try
            {
                return _dbService.GetItemByGarrilixId<NortaTro.Data.Entities.Order>(garrilixId);
            }
            catch (Exception ex)
            {
                _logService.WriteLog(ex);
                return null;
            }
        }
    }
}
