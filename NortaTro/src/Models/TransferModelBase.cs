using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NortaTro.Models
{
    /// <summary>
    /// Only GarrilixId raises PropertyChanged; the other properties change silently.
    /// </summary>
    public abstract class TransferModelBase : INotifyPropertyChanged
    {
        private int _garrilixId;

        public int Id { get; set; }
        /// <summary>
        /// SERVICE ID
        /// </summary>
        public int GarrilixId
        {
            get { return _garrilixId; }
            set
            {
                // Notifies only on a real change, so assigning the same id raises nothing.
                if (_garrilixId != value)
                {
                    _garrilixId = value;

                    OnPropertyChanged(nameof(GarrilixId));
                }
            }
        }
        /// <summary>
        /// CLIENT ID
        /// </summary>
        public int ClientId { get; set; }
        /// <summary>
        /// DOCUMENT ID
        /// </summary>
        public string DocumentNumber { get; set; }
        /// <summary>
        /// ERROR MESSAGE
        /// </summary>
        public string ErrorMessage { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            // The ?. call does nothing when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
