using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace NortaTro.Models
{
    /// <summary>
    /// A user-defined text block in the settings list. While TextBlockIsEditable is true the row
    /// shows entry fields and a save button, otherwise labels and an edit button.
    /// </summary>
    public class CustomTextBlockModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Local id of the CustomTextBlock row the entry shows.
        /// </summary>
        public int Id { get; set; }

        private string _name;
        private string _text;
        private bool _textBlockIsEditable;

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        public string Text
        {
            get => _text;
            set
            {
                if (_text != value)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public bool TextBlockIsEditable
        {
            get => _textBlockIsEditable;
            set
            {
                if (_textBlockIsEditable != value)
                {
                    _textBlockIsEditable = value;
                    OnPropertyChanged("TextBlockIsEditable");
                    // The button icon follows the edit mode.
                    OnPropertyChanged("SaveOrEditIcon");
                }
            }
        }

        /// <summary>
        /// FontAwesome glyph of the row button: floppy disk (save) while editing, pen (edit)
        /// otherwise.
        /// </summary>
        public string SaveOrEditIcon => TextBlockIsEditable ? "\uf0c7" : "\uf044";

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }
    }
}
