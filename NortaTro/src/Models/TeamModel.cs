/*
 * Holds one downloaded team record as a bindable model and turns it into a local Team entity. Of
 * its properties, only TeamMembers raises PropertyChanged, and only when the whole collection is
 * replaced. ConvertToEntityFromSync copies the scalar team fields into a new entity for the
 * sync-down path.
 */
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace NortaTro.Models
{
	public class TeamModel : INotifyPropertyChanged, IModelForSyncDown
	{
        private System.Collections.ObjectModel.ObservableCollection<StaffModel> _teamMembers;

        public TeamModel()
        {
            // Starts with an empty collection, so callers can add members right after construction
            // without a null check.
            this.TeamMembers = new System.Collections.ObjectModel.ObservableCollection<StaffModel>();
        }

        public int Id { get; set; }
         
        public int GarrilixId { get; set; }
         
        public int ClientId { get; set; }
         
        public string Name { get; set; }
         
        public string Description { get; set; }
         
        public string Info { get; set; }
         
        public Nullable<int> TeamleaderStaffId { get; set; }
         
        public Nullable<int> OrderId { get; set; }
         
        public bool Valid { get; set; }
         
        public bool Visible { get; set; }
         
        public string ForeignId { get; set; }
         
        public System.DateTime Created { get; set; }
         
        public int CreateUserId { get; set; }
         
        public Nullable<System.DateTime> ModTime { get; set; }
         
        public int ModUserId { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<StaffModel> TeamMembers
        {
            get { return _teamMembers; }
            set
            {
                _teamMembers = value;
                // Fires only when the collection object is swapped; adding or removing members is
                // reported by the collection's own CollectionChanged event instead.
                OnPropertyChanged(nameof(TeamMembers));
            }
        }

        public bool Deleted { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            // With no subscribers the event is null, and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(_PropertyName));
            }
        }

        /// <summary>
        /// Nothing here is awaited, so the returned task is already complete when the method
        /// returns. The entity comes back typed as dynamic.
        /// </summary>
        public async Task<dynamic> ConvertToEntityFromSync(IDbService dbService)
        {
            // The downloaded Id is stored as GarrilixId. A missing team leader becomes 0. Members,
            // ForeignId and the audit fields are not carried over.
            var entity = new Data.Entities.Team()
            {
                GarrilixId = this.Id,
                ClientId = this.ClientId,
                Name = this.Name,
                Description = this.Description,
                Info = this.Info,
                GarrilixTeamLeaderStaffId = this.TeamleaderStaffId ?? 0,
                OrderGarrilixId = this.OrderId,
                Valid = this.Valid,
                Visible = this.Visible
            };

            return entity;
        }
    }
}
