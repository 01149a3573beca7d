using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Field of a checklist. Received from the server during sync and bound in the checklist
    /// screen of a proof of performance, where exactly one of the Is* flags (derived from Type)
    /// makes the matching input visible.
    /// </summary>
    public class ChecklistFieldModel : INotifyPropertyChanged, IModelForSyncDown
    {
        #region Field types
        // Values of Type. The code never compares Type with a number, so these codes are the
        // app's own convention and the server has to send the same ones.
        public const int FieldTypeString = 1;
        public const int FieldTypeInteger = 2;
        public const int FieldTypeBoolean = 3;
        public const int FieldTypeDate = 4;
        public const int FieldTypeTime = 5;
        public const int FieldTypeDateTime = 6;
        public const int FieldTypeMail = 7;
        public const int FieldTypePassword = 8;
        #endregion

        private int _type;
        private string _inputString;
        private string _inputMail;
        private string _inputPassword;
        private bool _inputBoolean;
        private bool _isInvalidEmail;
        private bool _isDateEmpty = true;
        private string _selectDateButtonName = "Datum wählen";
        private string _selectTimeButtonName = "Zeit wählen";
        private const string SelectDateCaption = "Datum wählen";
        private const string SelectTimeCaption = "Zeit wählen";
        private const string DateFormat = "dd.MM.yyyy";

        #region Synced fields
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int ChecklistId { get; set; }

        public int Type
        {
            get => _type;
            set
            {
                if (_type != value)
                {
                    _type = value;
                    OnPropertyChanged("Type");
                    OnPropertyChanged("IsString");
                    OnPropertyChanged("IsInteger");
                    OnPropertyChanged("IsBoolean");
                    OnPropertyChanged("IsDate");
                    OnPropertyChanged("IsTime");
                    OnPropertyChanged("IsDateTime");
                    OnPropertyChanged("IsMail");
                    OnPropertyChanged("IsPassword");
                }
            }
        }

        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? Len { get; set; }
        public int? DecimalPoint { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public bool? Mandatory { get; set; }
        public string DefaultValue { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }
        public int Sort { get; set; }
        #endregion

        #region Field type flags
        public bool IsString => Type == FieldTypeString;
        public bool IsInteger => Type == FieldTypeInteger;
        public bool IsBoolean => Type == FieldTypeBoolean;
        public bool IsDate => Type == FieldTypeDate;
        public bool IsTime => Type == FieldTypeTime;
        public bool IsDateTime => Type == FieldTypeDateTime;
        public bool IsMail => Type == FieldTypeMail;
        public bool IsPassword => Type == FieldTypePassword;
        #endregion

        #region Input values
        /// <summary>
        /// Value of a text or integer field.
        /// </summary>
        public string InputString
        {
            get => _inputString;
            set
            {
                if (_inputString != value)
                {
                    _inputString = value;
                    OnPropertyChanged("InputString");
                }
            }
        }

        public string InputMail
        {
            get => _inputMail;
            set
            {
                if (_inputMail != value)
                {
                    _inputMail = value;
                    OnPropertyChanged("InputMail");
                }
            }
        }

        public string InputPassword
        {
            get => _inputPassword;
            set
            {
                if (_inputPassword != value)
                {
                    _inputPassword = value;
                    OnPropertyChanged("InputPassword");
                }
            }
        }

        public bool InputBoolean
        {
            get => _inputBoolean;
            set
            {
                if (_inputBoolean != value)
                {
                    _inputBoolean = value;
                    OnPropertyChanged("InputBoolean");
                }
            }
        }

        /// <summary>
        /// Set by the screen when the entered e-mail address is not valid.
        /// </summary>
        public bool IsInvalidEmail
        {
            get => _isInvalidEmail;
            set
            {
                if (_isInvalidEmail != value)
                {
                    _isInvalidEmail = value;
                    OnPropertyChanged("IsInvalidEmail");
                }
            }
        }

        /// <summary>
        /// True while no date is chosen for a date or date-time field; hides the clear button.
        /// </summary>
        public bool IsDateEmpty
        {
            get => _isDateEmpty;
            set
            {
                if (_isDateEmpty != value)
                {
                    _isDateEmpty = value;
                    OnPropertyChanged("IsDateEmpty");
                }
            }
        }

        /// <summary>
        /// Caption of the date button: the chosen date, or "Datum wählen" while none is chosen.
        /// </summary>
        public string SelectDateButtonName
        {
            get => _selectDateButtonName;
            set
            {
                if (_selectDateButtonName != value)
                {
                    _selectDateButtonName = value;
                    OnPropertyChanged("SelectDateButtonName");
                }
            }
        }

        /// <summary>
        /// Caption of the time button: the chosen time, or "Zeit wählen" while none is chosen.
        /// </summary>
        public string SelectTimeButtonName
        {
            get => _selectTimeButtonName;
            set
            {
                if (_selectTimeButtonName != value)
                {
                    _selectTimeButtonName = value;
                    OnPropertyChanged("SelectTimeButtonName");
                }
            }
        }

        /// <summary>
        /// Image drawn for the field in an HTML checklist (its signature pad); stored as the
        /// answer's binary value.
        /// </summary>
        public byte[] InputBinary { get; set; }
        #endregion

        #region Answer
        /// <summary>
        /// A stored field; Id and ChecklistId are the server ids the answers are kept under.
        /// </summary>
        public static ChecklistFieldModel ConvertFromEntity(ChecklistField field)
        {
            return new ChecklistFieldModel
            {
                Id = field.GarrilixId,
                ClientId = field.ClientId,
                ChecklistId = field.ChecklistId,
                Type = field.Type,
                Width = field.Width,
                Height = field.Height,
                Len = field.Len,
                DecimalPoint = field.DecimalPoint,
                Name = field.Name,
                Description = field.Description,
                Unit = field.Unit,
                Mandatory = field.Mandatory,
                DefaultValue = field.DefaultValue,
                Valid = field.Valid,
                Deleted = field.Deleted,
                Sort = field.Sort
            };
        }

        /// <summary>
        /// The entered value as the answer's text: a date as dd.MM.yyyy, a time as HH:mm, a date
        /// with time as both, a check box as true/false; empty when nothing is entered.
        /// </summary>
        public string GetValueCharacter()
        {
            string date = IsDateEmpty || SelectDateButtonName == SelectDateCaption ? string.Empty : SelectDateButtonName;
            string time = SelectTimeButtonName == SelectTimeCaption ? string.Empty : SelectTimeButtonName;
            if (IsBoolean) return InputBoolean.ToString().ToLower();
            if (IsMail) return InputMail ?? string.Empty;
            if (IsPassword) return InputPassword ?? string.Empty;
            if (IsDate) return date;
            if (IsTime) return time ?? string.Empty;
            if (IsDateTime) return (date + " " + time).Trim();
            return InputString ?? string.Empty;
        }

        /// <summary>
        /// Shows a stored answer (or the field's default value) in the inputs.
        /// </summary>
        public void SetValue(string valueCharacter, byte[] valueBinary = null)
        {
            InputBinary = valueBinary;
            var value = valueCharacter ?? string.Empty;
            if (IsBoolean) { InputBoolean = value.ToLower() == "true" || value == "1"; return; }
            if (IsMail) { InputMail = value; return; }
            if (IsPassword) { InputPassword = value; return; }
            if (IsDate || IsTime || IsDateTime)
            {
                var parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                var datePart = IsTime ? null : Array.Find(parts, p => DateTime.TryParseExact(p, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _));
                var timePart = IsDate ? null : Array.Find(parts, p => p.Contains(":"));
                IsDateEmpty = datePart == null;
                SelectDateButtonName = datePart ?? SelectDateCaption;
                SelectTimeButtonName = timePart ?? SelectTimeCaption;
                return;
            }
            InputString = value;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }

        /// <summary>
        /// Server Id becomes GarrilixId. ChecklistId stays the server id of the checklist, as
        /// SyncUpdateChecklistField stores it.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            return new ChecklistField
            {
                GarrilixId = Id,
                ClientId = ClientId,
                ChecklistId = ChecklistId,
                Type = Type,
                Width = Width,
                Height = Height,
                Len = Len,
                DecimalPoint = DecimalPoint,
                Name = Name,
                Description = Description,
                Unit = Unit,
                Mandatory = Mandatory,
                DefaultValue = DefaultValue,
                Valid = Valid,
                Deleted = Deleted,
                Sort = Sort
            };
        }
    }
}
