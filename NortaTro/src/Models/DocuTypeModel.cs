/*
 * Represents a document type in two directions: it is built from a stored DocuType entity by
 * ConvertFromEntity, and turned back into a DocuType by ConvertToEntityFromSync when data arrives
 * from sync. The header and footer text-block id properties do more than store a value. Assigning
 * a changed, non-null id starts a database lookup by GarrilixId through the IDbService resolved
 * from ViewModelLocator. That lookup later fills DefaultHeaderTextBlock or DefaultFooterTextBlock.
 * Because the lookup is not awaited, the matching text block appears some time after the id is
 * set, not at once.
 */
using System;
using Newtonsoft.Json;
using NortaTro.Data.Entities;
using System.Threading.Tasks;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using NortaTro.ViewModels.Base;

namespace NortaTro.Models
{
    public class DocuTypeModel : IModelForSyncDown
    {
        /// <summary>
        /// Backing fields let the id setters compare old and new values, so reassigning the same id
        /// does not repeat the database lookup.
        /// </summary>
        private int? _headerTextBlockId;
        private int? _footerTextBlockId;

        public int Id { get; set; }

        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }
        public int Type { get; set; }
        public int GarrilixType { get; set; }
        public bool Visible { get; set; }
        public int? Sort { get; set; }
        public bool MainDocu { get; set; }
        public bool SubDocu { get; set; }

        public string ForeignId { get; set; }


        /// <summary>
        /// Setting the id to a new number starts the header lookup; setting it to null stores null
        /// and starts no lookup, so DefaultHeaderTextBlock is left as it was.
        /// </summary>
        public int? HeaderTextBlockId
        {
            get => _headerTextBlockId;
            set
            {
                if (_headerTextBlockId != value)
                {
                    _headerTextBlockId = value;
                    if (_headerTextBlockId != null)
                    {
                        // Not awaited: the setter returns before DefaultHeaderTextBlock is
                        // assigned, so code that reads it right after setting the id may still see
                        // the earlier value.
                        GetHeaderTextBlock();
                    }
                }
            }
        }
        public int? FooterTextBlockId
        {
            get => _footerTextBlockId;
            set
            {
                if (_footerTextBlockId != value)
                {
                    _footerTextBlockId = value;
                    _footerTextBlockId = value;
                    if (_footerTextBlockId != null)
                    {
                        GetFooterTextBlock();
                    }
                }
            }
        }

        public TextBlock DefaultHeaderTextBlock { get; set; }
        public TextBlock DefaultFooterTextBlock { get; set; }

        public bool HideTextInput { get; set; }

        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// Runs as fire-and-forget from the setter. If ViewModelLocator resolves no IDbService,
        /// nothing is looked up and DefaultHeaderTextBlock keeps its current value.
        /// </summary>
        private async void GetHeaderTextBlock()
        {
            IDbService dbService = ViewModelLocator.Resolve<IDbService>();
            if (dbService != null)
            {
                // Text-block ids refer to the office-side id, so the lookup goes by GarrilixId
                // rather than the local primary key.
                DefaultHeaderTextBlock = await dbService.GetItemByGarrilixIdAsync<TextBlock>(Convert.ToInt32(_headerTextBlockId));
            }
        }

        /// <summary>
        /// Mirrors GetHeaderTextBlock for the footer, looking the text block up by GarrilixId and
        /// writing the result to DefaultFooterTextBlock once the await completes.
        /// </summary>
        private async void GetFooterTextBlock()
        {
            IDbService dbService = ViewModelLocator.Resolve<IDbService>();
            if (dbService != null)
            {
                DefaultFooterTextBlock = await dbService.GetItemByGarrilixIdAsync<TextBlock>(Convert.ToInt32(_footerTextBlockId));
            }
        }


        /// <summary>
        /// Builds and returns a separate model and leaves the instance it is called on unchanged.
        /// Because the initializer assigns the text-block ids through their setters, each non-null
        /// id starts its own lookup on the new model.
        /// </summary>
        public DocuTypeModel ConvertFromEntity(DocuType docuType)
        {
            var modelFromEntity = new DocuTypeModel
            {
                ClientId = docuType.ClientId,
                Deleted = docuType.Deleted,
                Description = docuType.Description,
                FooterTextBlockId = docuType.FooterTextBlockId,
                ForeignId = docuType.ForeignId,
                HeaderTextBlockId = docuType.HeaderTextBlockId,
                Id = docuType.Id,
                Info = docuType.Info,
                GarrilixId = docuType.GarrilixId,
                GarrilixType = docuType.GarrilixType,
                MainDocu = docuType.MainDocu,
                Name = docuType.Name,
                Sort = docuType.Sort,
                SubDocu = docuType.SubDocu,
                Type = docuType.Type,
                Valid = docuType.Valid,
                Visible = docuType.Visible,
                HideTextInput = docuType.HideTextInput
            };

            return modelFromEntity;
        }


        /// <summary>
        /// Maps synced data to an entity: the incoming Id becomes the entity's GarrilixId and Type
        /// becomes GarrilixType; the local Id is left for the database to assign.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            // Only the text-block ids go into the entity; the DefaultHeaderTextBlock and
            // DefaultFooterTextBlock objects are not copied, and the model's own GarrilixId and
            // GarrilixType are not read here.
            var returnEntity = new DocuType()
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                Info = Info,
                GarrilixType = Type,
                Sort = Sort,
                MainDocu = MainDocu,
                SubDocu = SubDocu,
                HeaderTextBlockId = HeaderTextBlockId,
                FooterTextBlockId = FooterTextBlockId,
                Valid = Valid,
                Visible = Visible,
                Deleted = Deleted,
                HideTextInput = HideTextInput
            };
            return returnEntity;
        }
    }
}
