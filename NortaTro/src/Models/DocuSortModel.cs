using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NortaTro.Models
{
    /// <summary>
    /// One row of the document reorder list; SortDescription is the text shown for the document.
    /// </summary>
    public class DocuSortModel : INotifyPropertyChanged
    {
        private string _sortDescription;

        /// <summary>
        /// The documentation the row stands for; moving the row changes its parent and number.
        /// </summary>
        public NortaTro.Data.Entities.Docu Docu { get; set; }

        public string SortDescription
        {
            get => _sortDescription;
            set
            {
                if (_sortDescription != value)
                {
                    _sortDescription = value;
                    OnPropertyChanged("SortDescription");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
