/*
 * Holds a counterparty record that can be bound to a UI and read from or written to JSON. Every
 * stored property is backed by a private field, and its setter raises PropertyChanged only when
 * the value actually changes. Two read-only properties, DisplayTitle and Initials, are built from
 * Name and Inn. Those setters therefore also announce the derived names, so bound views refresh
 * them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class Counterparty : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields start as empty strings, so a fresh instance gives "??" for Initials and
        /// an empty DisplayTitle.
        /// </summary>
        private Guid _id;
        private Guid _companyId;
        private string _name = string.Empty;
        private string _inn = string.Empty;
        private string _kpp = string.Empty;
        private string _phone = string.Empty;
        private string _contactPerson = string.Empty;
        private string _details = string.Empty;
        private Guid? _clientId;
        private DateTime? _createdAt;
        private DateTime? _updatedAt;


        [JsonPropertyName("id")]
        public Guid Id
        {
            get => _id;
            // This equality guard is used by every setter and stops repeated assignments from
            // raising redundant change notifications.
            set { if (_id != value) { _id = value; OnPropertyChanged(nameof(Id)); } }
        }

        [JsonPropertyName("company")]
        public Guid CompanyId
        {
            get => _companyId;
            set { if (_companyId != value) { _companyId = value; OnPropertyChanged(nameof(CompanyId)); } }
        }

        [JsonPropertyName("name")]
        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                    // DisplayTitle and Initials both read Name, so they are announced here too;
                    // dropping these calls would leave bound labels stale after a rename.
                    OnPropertyChanged(nameof(DisplayTitle));
                    OnPropertyChanged(nameof(Initials));
                }
            }
        }

        [JsonPropertyName("inn")]
        public string Inn
        {
            get => _inn;
            set
            {
                if (_inn != value)
                {
                    _inn = value;
                    OnPropertyChanged(nameof(Inn));
                    // Only DisplayTitle depends on Inn, so Initials is not raised here.
                    OnPropertyChanged(nameof(DisplayTitle));
                }
            }
        }

        [JsonPropertyName("kpp")]
        public string Kpp
        {
            get => _kpp;
            set { if (_kpp != value) { _kpp = value; OnPropertyChanged(nameof(Kpp)); } }
        }

        [JsonPropertyName("phone")]
        public string Phone
        {
            get => _phone;
            set { if (_phone != value) { _phone = value; OnPropertyChanged(nameof(Phone)); } }
        }

        [JsonPropertyName("contact_person")]
        public string ContactPerson
        {
            get => _contactPerson;
            set { if (_contactPerson != value) { _contactPerson = value; OnPropertyChanged(nameof(ContactPerson)); } }
        }

        [JsonPropertyName("details")]
        public string Details
        {
            get => _details;
            set { if (_details != value) { _details = value; OnPropertyChanged(nameof(Details)); } }
        }

        [JsonPropertyName("client")]
        public Guid? ClientId
        {
            get => _clientId;
            set { if (_clientId != value) { _clientId = value; OnPropertyChanged(nameof(ClientId)); } }
        }

        [JsonPropertyName("created_at")]
        public DateTime? CreatedAt
        {
            get => _createdAt;
            set { if (_createdAt != value) { _createdAt = value; OnPropertyChanged(nameof(CreatedAt)); } }
        }

        [JsonPropertyName("updated_at")]
        public DateTime? UpdatedAt
        {
            get => _updatedAt;
            set { if (_updatedAt != value) { _updatedAt = value; OnPropertyChanged(nameof(UpdatedAt)); } }
        }

        // Вычисляемое свойство для заголовка плашки
        [JsonIgnore]
        public string DisplayTitle => string.IsNullOrWhiteSpace(Inn) ? Name : $"{Name} (ИНН: {Inn})";
        /// <summary>
        /// Uses the first letters of the first two space-separated words, uppercased: "ivan petrov"
        /// gives "IP", "Ivan Ivanovich Petrov" gives "II", and "alpha" gives "A". A null, empty or
        /// whitespace-only Name gives "??".
        /// </summary>
        [JsonIgnore]
        public string Initials
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Name)) return "??";
                // Only the space character separates words here, and RemoveEmptyEntries drops the
                // empty pieces that runs of spaces produce.
                var words = Name.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) return "??";
                if (words.Length == 1) return words[0][0].ToString().ToUpper();
                return $"{words[0][0]}{words[1][0]}".ToUpper();
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Each setter passes the property name explicitly, so CallerMemberName only fills it in
        /// when the method is called without an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
