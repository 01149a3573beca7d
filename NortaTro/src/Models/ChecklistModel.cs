using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;
using Xamarin.Forms;

namespace NortaTro.Models
{
    /// <summary>
    /// Checklist as received from the server; the HTML layouts are also used to render the
    /// checklists of a proof of performance. On a document it carries its fields with their
    /// values and whether its card is open.
    /// </summary>
    public class ChecklistModel : IModelForSyncDown, INotifyPropertyChanged
    {
        private bool _isVisible;

        public int Id { get; set; }
        public int ClientId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string HtmlGenerated { get; set; }
        public string HtmlUserdefined { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        #region On a document
        public ObservableCollection<ChecklistFieldModel> ChecklistFields { get; set; } = new ObservableCollection<ChecklistFieldModel>();

        /// <summary>
        /// Whether the card is open, showing its fields.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    OnPropertyChanged("IsVisible");
                    OnPropertyChanged("OpenCloseIcon");
                }
            }
        }

        /// <summary>
        /// FontAwesome chevron: up while open, down while closed.
        /// </summary>
        public string OpenCloseIcon => IsVisible ? "\uF077" : "\uF078";

        /// <summary>
        /// Height of the fields row of the card; it fits its fields.
        /// </summary>
        public GridLength ChecklistGridHeight => GridLength.Auto;

        /// <summary>
        /// The HTML the checklist is shown with: the user-defined layout, else the generated one.
        /// </summary>
        public string Html => string.IsNullOrEmpty(HtmlUserdefined) ? HtmlGenerated : HtmlUserdefined;

        /// <summary>
        /// A stored checklist with its valid fields in their order. Id is the server id, as the
        /// answers store it.
        /// </summary>
        public static ChecklistModel ConvertFromEntity(Checklist checklist, IEnumerable<ChecklistField> fields)
        {
            var model = new ChecklistModel
            {
                Id = checklist.GarrilixId,
                ClientId = checklist.ClientId,
                Name = checklist.Name,
                Description = checklist.Description,
                HtmlGenerated = checklist.HtmlGenerated,
                HtmlUserdefined = checklist.HtmlUserdefined,
                Valid = checklist.Valid,
                Deleted = checklist.Deleted
            };
            foreach (var field in fields.Where(i => i.Valid && !i.Deleted).OrderBy(i => i.Sort))
            {
                model.ChecklistFields.Add(ChecklistFieldModel.ConvertFromEntity(field));
            }
            return model;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
        #endregion

        /// <summary>
        /// Server Id becomes GarrilixId; nothing has to be resolved locally.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new Checklist
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Name = Name,
                Description = Description,
                HtmlGenerated = HtmlGenerated,
                HtmlUserdefined = HtmlUserdefined,
                Valid = Valid,
                Deleted = Deleted
            };
        }
    }
}
