/*
 * Describes a document file both for display and for sync-down. ThumbNail and SyncStateIcon notify
 * bound views when they change, while the other properties are plain. ConvertToEntityFromSync
 * fills a DocuFile only when its document is already stored locally and otherwise returns null.
 * Callers must therefore handle a null result, and documents need syncing before their files.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    public class DocuFileModel : TransferModelBase, INotifyPropertyChanged, IModelForSyncDown
    {
        private byte[] _thumbNail;
        private string _syncStateIcon;
        public string ServerFilePath { get; set; }
        public string GarrilixFileName { get; set; }
        public string DisplayFileName { get; set; }
        public int DeliveryNoteId { get; set; }
        public int GarrilixDeliveryNoteId { get; set; }
        public int ProofOfPerformanceId { get; set; }
        public int GarrilixProofOfPerformanceId { get; set; }

        public int OrderId { get; set; }
        public int GarrilixOrderId { get; set; }
        /// <summary>
        /// The change check compares array references, so changing bytes inside the current array
        /// raises no PropertyChanged; a new array must be assigned.
        /// </summary>
        public byte[] ThumbNail
        {
            get =>   _thumbNail;
            set
            {
                if (_thumbNail != value)
                {
                    _thumbNail = value;
                    OnPropertyChanged();
                }
            }
        }
        public double FileSize { get; set; }
        public int DocuId { get; set; }
        public int GarrilixDocuId { get; set; }
        public string Subject { get; set; }
        public string FileName { get; set; }
        public string Filename { get; set; }
        public string ForeignId { get; set; }
        public int FileType { get; set; }
        public int Type { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public int GarrilixStaffId { get; set; }
        public bool IsDelete { get; set; }
        /// <summary>
        /// ConvertToEntityFromSync does not set the delivery note, proof of performance and order
        /// ids, ForeignId, FileSize, the local-state fields, the staff objects or the two
        /// observable properties.
        /// </summary>
        public DateTime LastModifiedLocal { get; set; }
        public double LocalFileSize { get; set; }
        public DateTime Created { get; set; }
        public int CreatedUserId { get; set; }
        public DateTime ModTime { get; set; }
        public int ModUserId { get; set; }
        public Staff CreatedStaff { get; set; }
        public Staff ModStaff { get; set; }
        public string SyncStateIcon
        {
            get => _syncStateIcon;
            set
            {
                if (_syncStateIcon != value)
                {
                    _syncStateIcon = value;
                    OnPropertyChanged();
                }
            }
        }

        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var entityItem = new DocuFile();
            entityItem.GarrilixId = this.Id;
            entityItem.ClientId = this.ClientId;
            // DocuId on the model carries the server id, so it is stored as GarrilixDocuId and
            // also used as the lookup key.
            entityItem.GarrilixDocuId = this.DocuId;

            // The other converters leave a local id at 0 when a record is missing, but here this
            // lookup decides the whole result. The fields below are copied only after the document
            // is found.
            var localDocu = (await dbService.GetItemByGarrilixIdAsync<Docu>(entityItem.GarrilixDocuId));
            if (localDocu != null)
            {
                entityItem.DocuId = localDocu.Id;

                entityItem.Subject = this.Subject;
                // The server sends the name in Filename, which is stored as GarrilixFileName;
                // FileName and DisplayFileName are not used here.
                entityItem.GarrilixFileName = this.Filename;
                entityItem.FileType = this.FileType;
                entityItem.Type = this.Type;
                entityItem.Visible = this.Visible;
                entityItem.Valid = this.Valid;
                entityItem.Deleted = this.Deleted;
                entityItem.Created = this.Created;
                entityItem.CreatedUserId = this.CreatedUserId;
                entityItem.ModTime = this.ModTime;
                entityItem.ModUserId = this.ModUserId;
                return entityItem;
            }
            return null;
        }
    }
}
