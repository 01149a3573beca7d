using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NortaTro.Data.Entities;
using NortaTro.Models.Interfaces;
using NortaTro.Services.Database;

namespace NortaTro.Models
{
    /// <summary>
    /// Article as received from the server and as listed in the article selection. In a synced
    /// model ArticleGroupId is the server id of the group; PositionAmount is the amount the user
    /// enters for a new position and is the only property that raises PropertyChanged.
    /// </summary>
    public class ArticleModel : INotifyPropertyChanged, IModelForSyncDown
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public int ClientId { get; set; }
        public string Number { get; set; }
        public string Description { get; set; }
        public string Description2 { get; set; }
        public string Description3 { get; set; }
        public string Info { get; set; }
        public decimal? Price1 { get; set; }
        public decimal? PriceFactor { get; set; }
        public decimal? PurchasePrice { get; set; }
        public int? ArticleGroupId { get; set; }
        public int? GarrilixArticleGroupId { get; set; }
        public int? TypeId { get; set; }
        public string ForeignId { get; set; }
        public string Unit { get; set; }
        public string EAN { get; set; }
        public string Barcode { get; set; }
        public bool WithCharge { get; set; }
        public bool SingleUsedMode { get; set; }
        public bool Visible { get; set; }
        public bool Valid { get; set; }
        public bool Deleted { get; set; }

        private decimal? _positionAmount;
        public decimal? PositionAmount
        {
            get => _positionAmount;
            set
            {
                if (_positionAmount != value)
                {
                    _positionAmount = value;
                    OnPropertyChanged("PositionAmount");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string _PropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(_PropertyName));
        }

        /// <summary>
        /// Server Id becomes GarrilixId and the server group id GarrilixArticleGroupId, as in the
        /// update path. The local group id is looked up and stays null when the group is not
        /// stored yet.
        /// </summary>
        public async Task<object> ConvertToEntityFromSync(IDbService dbService)
        {
            var article = new Article
            {
                GarrilixId = Id,
                ClientId = ClientId,
                Number = Number,
                Description = Description,
                Description2 = Description2,
                Description3 = Description3,
                Info = Info,
                Price1 = Price1,
                PriceFactor = PriceFactor,
                PurchasePrice = PurchasePrice,
                GarrilixArticleGroupId = ArticleGroupId,
                TypeId = TypeId,
                ForeignId = ForeignId,
                Unit = Unit,
                EAN = EAN,
                Barcode = Barcode,
                WithCharge = WithCharge,
                SingleUsedMode = SingleUsedMode,
                Visible = Visible,
                Valid = Valid,
                Deleted = Deleted
            };

            if (article.GarrilixArticleGroupId != null)
            {
                int garrilixGroupId = (int)article.GarrilixArticleGroupId;
                var group = await dbService.AttemptAndRetry(() => dbService.Database.Table<ArticleGroup>().Where(i => i.GarrilixId == garrilixGroupId).FirstOrDefaultAsync());
                if (group != null)
                {
                    article.ArticleGroupId = group.Id;
                }
            }

            return article;
        }
    }
}
