/*
 * Reads and writes communication objects, com types, system com types, addresses and countries in
 * the local SQLite database, mostly through _dbService.AttemptAndRetry with 10 as its second
 * argument. Every method catches exceptions and logs them. Each then returns a fallback instead of
 * throwing: null for entity reads, 0 for the insert, and an empty or partly filled list for the
 * model reads. Only the e-mail lookup goes through OrderDataService, using the members it returns.
 * Address and country results map the entity's GarrilixId into the model's Id.
 */
using NortaTro.Data.Entities;
using NortaTro.Models;
using NortaTro.Services.Database;
using NortaTro.Services.HttpRequest;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NortaTro.Services.Data
{
    public class ComObjectDataService : BaseDataService
    {
        #region VARIABLES
        /// <summary>
        /// Used only by GetEmailComObjectsForOrderMembers to load the members of an order.
        /// </summary>
        OrderDataService _orderDataService { get; }
        #endregion
        #region CONSTRUCTOR
        public ComObjectDataService(LogService logService, IDbService dbService, OrderDataService orderDataService) : base(logService, dbService)
        {
            _orderDataService = orderDataService;
        }
        #endregion
        #region AddressComObject STUFF
        /// <summary>
        /// Methode gibt alle com Objekte zurück, die zur Adresse defininiert sind. 
        /// 
        /// Wenn die Adresse eine Hauptadresse ist, dann werden auch die Com Objekte 
        /// der zugehörigen Subadressen zurückegegeben.
        /// </summary>
        public async Task<List<AddressComObject>> GetComObjectsForAddress(int garrilixAddressId)
        {
            // Runs three queries. The first finds the main address's com objects. The second finds
            // addresses whose MainAddressId equals the given id. The third finds the com objects
            // whose AddressId is one of those sub-addresses' GarrilixIds. AddressId is therefore
            // matched against server ids, not local Ids. Example: address 5 with sub-addresses 7
            // and 8 yields the objects of 5, then those of 7 and 8.
            try
            {
                //holen der comObjects der MainAdresse
                List<AddressComObject> mainAddressComObjects = await _dbService.AttemptAndRetry(() => database.Table<AddressComObject>().Where(i => i.AddressId == garrilixAddressId).ToListAsync(), 10);

                //holen der subadressen falls vorhanden
                var subAddresses = await _dbService.AttemptAndRetry(() => database.Table<Address>().Where(i => i.MainAddressId == garrilixAddressId).ToListAsync(), 10);

                //holen der GarrilixIds der Subadressen
                IEnumerable<int> subAddressGarrilixIds = subAddresses.Select(j => j.GarrilixId);

                //zu result liste addieren
                List<AddressComObject> subAddressComObjects = await _dbService.AttemptAndRetry(() => database.Table<AddressComObject>().Where(i => subAddressGarrilixIds.Contains(i.AddressId)).ToListAsync(), 10);

                // The first query's list is extended in place, so main-address entries come before
                // sub-address entries, with no duplicate check.
                mainAddressComObjects.AddRange(subAddressComObjects);

                return mainAddressComObjects;
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            // Reached only after an exception; null here differs from the empty list returned when
            // nothing matches.
            return null;
        }
        /// <summary>
        /// Methode gibt ein spezifisches AddressComObject zurück, identifiziert durch den GarrilixId
        /// 
        /// Wenn es nicht gefunden wird, wird null zurückgegeben
        /// </summary>
        public async Task<AddressComObject> GetComObjectByGarrilixIdAsync(int garrilixComObjectId)
        {
            try
            {
                // FirstOrDefaultAsync gives null when no row has that GarrilixId, so a missing row
                // and a logged failure look the same to the caller.
                return await _dbService.AttemptAndRetry(() => database.Table<AddressComObject>().Where(i => i.GarrilixId == garrilixComObjectId).FirstOrDefaultAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            return null;
        }

        /// <summary>
        /// Collects, in member order, each member's PreferedEmailComObject whose Value is
        /// non-empty; members without one are skipped. Example: three members, one lacking an
        /// e-mail, give two entries. A null or empty member list gives an empty list.
        /// </summary>
        public async Task<List<AddressComObjectModel>> GetEmailComObjectsForOrderMembers(int garrilixOrderId)
        {
            List<AddressComObjectModel> result = new List<AddressComObjectModel>();
            try
            {
                List<MemberModel> members = await _orderDataService.GetOrderMembersAsync(garrilixOrderId);

                if (members != null && members.Count > 0)
                {
                    foreach (MemberModel orderRelatedMember in members)
                    {
                        AddressComObjectModel preferedEmailComObject = orderRelatedMember.PreferedEmailComObject;

                        if (preferedEmailComObject != null && !string.IsNullOrEmpty(preferedEmailComObject.Value))
                        {
                            result.Add(preferedEmailComObject);
                        }
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");

            }
            // After an exception, the entries collected before the failure are returned, so the
            // list can be partial.
            return result;
        }

      

        /// <summary>
        /// Methode fügt ein neues AddressComObjekt in die Datenbank ein
        /// 
        /// Methode gibt die DB ID des Eintrags zurück, sonst 0
        /// </summary>
        public async Task<int> InsertComObjectAsync(AddressComObjectModel model)
        {
            try
            {
                // No Id is copied from the model; the value returned below is read from the entity
                // after InsertDbEntry has run.
                var entity = new AddressComObject()
                {
                    AddressId = model.AddressId,
                    ClientId = model.ClientId,
                    ComTypeId = model.ComTypeId,
                    Info = model.Info,
                    GarrilixId = model.GarrilixId,
                    Sort = model.Sort,
                    Value = model.Value,
                    ForeignId = model.ForeignId
                };

                await _dbService.InsertDbEntry(entity);

                return entity.Id;
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            // 0 marks a failed insert, matching the summary's contract.
            return 0;
        }
        #endregion

        #region ComType STUFF
        public async Task<List<ComType>> GetAllComTypesAsync()
        {
            try
            {
                // Loads the whole table without a client filter; null signals a logged failure.
                return await _dbService.AttemptAndRetry(() => database.Table<ComType>().ToListAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            return null;
        }

        public async Task<ComType> GetComTypeByGarrilixIdAsync(int garrilixComTypeId)
        {
            try
            {
                // Null both when no com type has that GarrilixId and after a logged failure.
                return await _dbService.AttemptAndRetry(() => database.Table<ComType>().Where(i => i.GarrilixId == garrilixComTypeId).FirstOrDefaultAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            return null;
        }

        #endregion

        #region Address STUFF

        /// <summary>
        /// Searches the local addresses (valid, not deleted) whose names, street, zip code or
        /// location contain the text, ignoring case; onlyDebitor keeps the debitors only. The
        /// results carry the server id as Id, by name. Never null.
        /// </summary>
        public async Task<List<ReducedAddressModel>> SearchAddressesAsync(string searchText, bool onlyDebitor)
        {
            try
            {
                // A null search text becomes empty, and Contains with an empty string is true, so
                // every candidate row then matches. Example: "  Berg " becomes "berg" and matches
                // a Street of "Bergstrasse".
                string text = (searchText ?? string.Empty).Trim().ToLower();
                // Validity, deletion and the debitor flag are filtered in the query; the text
                // match runs afterwards in memory over the loaded rows.
                List<Address> addresses = await _dbService.AttemptAndRetry(() => database.Table<Address>().Where(i => i.Valid && !i.Deleted && (!onlyDebitor || i.IsDebitor)).ToListAsync(), 10);

                // AddressInfo joins name, street and zip/location with ", " and drops blank parts.
                // Example: Name1 "Meyer", Name2 null, Street "Hauptstr. 1", ZipCode "12345",
                // Location "Ort" give "Meyer, Hauptstr. 1, 12345 Ort".
                return addresses
                    .Where(i => new[] { i.Name1, i.Name2, i.Name3, i.Street, i.ZipCode, i.Location }.Any(j => j != null && j.ToLower().Contains(text)))
                    .OrderBy(i => i.Name1)
                    .Select(i => new ReducedAddressModel
                    {
                        Id = i.GarrilixId,
                        Name1 = i.Name1,
                        Name2 = i.Name2,
                        Name3 = i.Name3,
                        Street = i.Street,
                        ZipCode = i.ZipCode,
                        Location = i.Location,
                        CountryId = i.CountryId,
                        AddressInfo = string.Join(", ", new[] { string.Join(" ", i.Name1, i.Name2).Trim(), i.Street, string.Join(" ", i.ZipCode, i.Location).Trim() }.Where(j => !string.IsNullOrWhiteSpace(j))),
                        IsDebitor = i.IsDebitor,
                        IsStaff = i.IsStaff,
                        IsCreditor = i.IsCreditor,
                        IsDeliveryAddress = i.IsDeliveryAddress,
                        IsRepresentative = i.IsRepresentative,
                        IsMember = i.IsMember,
                        IsContact = i.IsContact,
                        MainAddressId = i.MainAddressId,
                        MainAddressName = i.MainAddressName
                    }).ToList();
            }
            catch (Exception e)
            {
                // Unlike the other methods, this one logs without a file path and returns an empty
                // list, never null.
                await _logService.WriteLogAsync(e);
            }
            return new List<ReducedAddressModel>();
        }

        /// <summary>
        /// The countries, by code; Id is the server id, as in the addresses and orders. Never null.
        /// </summary>
        public async Task<List<CountryModel>> GetCountriesAsync()
        {
            try
            {
                // Sorting by Code happens in the query; the mapping keeps that order.
                List<Country> countries = await _dbService.AttemptAndRetry(() => database.Table<Country>().OrderBy(i => i.Code).ToListAsync(), 10);
                return countries.Select(i => new CountryModel { Id = i.GarrilixId, ClientId = i.ClientId, Code = i.Code, IsoCode = i.IsoCode, Eu = i.Eu, Name = i.Name, Description = i.Description }).ToList();
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e);
            }
            return new List<CountryModel>();
        }

        #endregion

        #region SysComType STUFF

        public async Task<List<SysComType>> GetAllSysComTypesAsync()
        {
            try
            {
                // Loads every system com type; null only after a logged failure.
                return await _dbService.AttemptAndRetry(() => database.Table<SysComType>().ToListAsync(), 10);
            }
            catch (Exception e)
            {
                await _logService.WriteLogAsync(e, "C:\\TFS_Projects\\GarrilixMobilApp\\NortaTro\\Services\\Data\\ComObjectDataService.cs");
            }
            return null;
        }

        #endregion
    }
}
