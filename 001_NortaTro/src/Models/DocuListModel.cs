using NortaTro.Enums;
using NortaTro.Models.Interfaces;

namespace NortaTro.Models
{
    /// <summary>
    /// A documentation as a report source. Id is the local and GarrilixId the server id of the
    /// Docu; the PDF of the documentation is created from them.
    /// </summary>
    public class DocuListModel : IModelForActivity
    {
        public int Id { get; set; }
        public int GarrilixId { get; set; }
        public LocalActivityState ActivityState { get; set; }
    }
}
