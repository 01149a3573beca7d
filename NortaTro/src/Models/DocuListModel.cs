using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NortaTro.Data.Entities;
using NortaTro.Enums;
using NortaTro.Models.Interfaces;

namespace NortaTro.Models
{
    /// <summary>
    /// A documentation as a report source and as a row of the documentation list. Id is the local
    /// and GarrilixId the server id of the Docu; the PDF of the documentation is created from them.
    /// </summary>
    public class DocuListModel : IModelForActivity, INotifyPropertyChanged
    {
        private bool _visible;

        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public LocalActivityState ActivityState { get; set; }
        public LocalActivityState MailState { get; set; }

        #region List row
        /// <summary>
        /// The stored docu the row shows.
        /// </summary>
        public Docu Docu { get; set; }

        /// <summary>
        /// Depth below the main documentation (0 for a main one); the row is indented by it.
        /// </summary>
        public int Level { get; set; }

        /// <summary>
        /// Number, subject and date, as the row's title.
        /// </summary>
        public string DocuInfo { get; set; }
        public string StateString { get; set; }
        public string CreateUserName { get; set; }
        public string MemberInfo { get; set; }
        public bool MemberInfoVisible => !string.IsNullOrEmpty(MemberInfo);
        public List<DocuAttribute> DocuAttributes { get; set; } = new List<DocuAttribute>();
        public int DocuFileCount { get; set; }

        /// <summary>
        /// Members marked for e-mail (the envelope of the members tab).
        /// </summary>
        public int EmailMemberCount { get; set; }
        public string SyncStateIcon => GarrilixId > 0 ? "\uF00C" : string.Empty;

        public bool Visible
        {
            get => _visible;
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    OnPropertyChanged("Visible");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
