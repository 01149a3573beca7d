using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NortaTro.Models
{
    /// <summary>
    /// An input value that a screen checks before using it (e.g. the passwords of ChangePasswordView,
    /// bound as OldPassword.Value); the view model keeps whether it is valid in its own flags.
    /// </summary>
    public class ValidatableObject<T> : INotifyPropertyChanged
    {
        private T _value;

        public T Value
        {
            get => _value;
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
