/*
 * Carries one address as received in a sync and converts it field by field into the local Address
 * entity through IModelForSyncDown.
 */
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Address as received from the server. MainAddressId is the server id of the main address
    /// and is stored unchanged.
    /// </summary>
    public class AddressModel : IModelForSyncDown
    {
        /// <summary>
        /// Id is the server id and goes into GarrilixId. The entity's own Id is not set here, so
        /// the database assigns it.
        /// </summary>
        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name1 { get; set; }
        public string Name2 { get; set; }
        public string Name3 { get; set; }
        public string Street { get; set; }
        public string Location { get; set; }
        public string ZipCode { get; set; }
        /// <summary>
        /// CountryId, AddressTypeId and ZoneId are copied as they arrive, without a local lookup,
        /// and null stays null.
        /// </summary>
        public int? CountryId { get; set; }
        public int? AddressTypeId { get; set; }
        public int? ZoneId { get; set; }
        public string Title { get; set; }
        public string Salutation { get; set; }
        /// <summary>
        /// Gender is a plain int and is copied without any mapping.
        /// </summary>
        public int Gender { get; set; }
        public string ForeignId { get; set; }
        public bool Valid { get; set; }
        public bool Visible { get; set; }
        public bool Deleted { get; set; }
        /// <summary>
        /// The Is flags are independent, so one address can be both staff and contact, and nothing
        /// here checks combinations.
        /// </summary>
        public bool IsStaff { get; set; }
        public bool IsRepresentative { get; set; }
        public bool IsDeliveryAddress { get; set; }
        public bool IsDebitor { get; set; }
        public bool IsCreditor { get; set; }
        public bool IsMember { get; set; }
        public bool IsContact { get; set; }
        /// <summary>
        /// MainAddressName is copied as text, so showing it does not depend on looking up
        /// MainAddressId.
        /// </summary>
        public string MainAddressName { get; set; }
        public int? MainAddressId { get; set; }

        /// <summary>
        /// Server Id becomes GarrilixId; the other fields are copied as in the update path.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // No local lookup happens here, unlike in AppointmentModel, which resolves its server
            // ids through dbService, so the task completes synchronously.
            return new Address
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name1 = Name1,
                Name2 = Name2,
                Name3 = Name3,
                Street = Street,
                Location = Location,
                ZipCode = ZipCode,
                CountryId = CountryId,
                AddressTypeId = AddressTypeId,
                ZoneId = ZoneId,
                Title = Title,
                Salutation = Salutation,
                Gender = Gender,
                ForeignId = ForeignId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                IsStaff = IsStaff,
                IsRepresentative = IsRepresentative,
                IsDeliveryAddress = IsDeliveryAddress,
                IsDebitor = IsDebitor,
                IsCreditor = IsCreditor,
                IsMember = IsMember,
                IsContact = IsContact,
                MainAddressName = MainAddressName,
                MainAddressId = MainAddressId
            };
        }
    }
}
