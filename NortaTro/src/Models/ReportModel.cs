/*
 * Describes a report file tied to a document and an order: file and report names, signature path,
 * server location, PDF size and any error text. Setting BaseDocumentType also sets DocumentType,
 * which can only be changed from inside the class, for the four mapped kinds.
 */
using NortaTro.Enums;

namespace NortaTro.Models
{
    public class ReportModel
    {
        private BaseDocumentType _baseDocumentType;
        public int Id { get; set; }
        public int ClientId { get; set; }
        public int DocumentGarrilixId { get; set; }
        public int OrderGarrilixId { get; set; }
        public string FileName { get; set; }
        public string ReportName { get; set; }
        public string SignatureFilePath { get; set; }

        public string UrlPath { get; set; }
        public string ServerUrl { get; set; }
        public string DestReportName { get; set; }
        public long PdfFileSize { get; set; }
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The private setter means this changes only through the BaseDocumentType setter.
        /// </summary>
        public PrintDocumentType DocumentType { get; private set; }


        public BaseDocumentType BaseDocumentType
        {
            get
            {
                return _baseDocumentType;
            }
            set
            {
                // OutgoingEmail maps to Email; the other three map to the same-named print type.
                // Any other value leaves DocumentType as it was, so after DeliveryNote and then an
                // unmapped value, DocumentType is still DeliveryNote.
                switch (value)
                {
                    case BaseDocumentType.DeliveryNote:
                        DocumentType = PrintDocumentType.DeliveryNote;
                        break;
                    case BaseDocumentType.OutgoingEmail:
                        DocumentType = PrintDocumentType.Email;
                        break;
                    case BaseDocumentType.ProofOfPerformance:
                        DocumentType = PrintDocumentType.ProofOfPerformance;
                        break;
                    case BaseDocumentType.Documentation:
                        DocumentType = PrintDocumentType.Documentation;
                        break;
                }


                // Stored after the mapping, whatever the value.
                _baseDocumentType = value;
            }
        }

        public int DocuId { get; set; }
        public int OrderId { get; set; }
        public string DocumentNumber { get; set; }

        public bool IsTempFile { get; set; }
        public bool IsMailAttachment { get; set; }
    }
}
