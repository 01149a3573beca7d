using NortaTro.Enums;

namespace NortaTro.Helpers
{
    internal class SignatureFileNameHelper
    {
        /// <summary>
		/// Generates name for file name of temporarily saved signature for new documents that don't have a server id yet
		/// </summary>
		/// <param name="localDocumentId">Local document id</param>
		/// <param name="documentType">Type of the document</param>
		public static string GetLocalSignatureFileName(int localDocumentId, BaseDocumentType documentType)
        {
            // Only delivery notes and proofs of performance get a name. Other types get an empty
            // string. For example, staff 7, local id 3, delivery note gives
            // "DN_local_7_3_Signature.jpg".
            switch (documentType)
            {
                case BaseDocumentType.DeliveryNote:
                    return "DN_local_" + App.garrilixStaffId + "_" + localDocumentId + "_Signature.jpg";
                case BaseDocumentType.ProofOfPerformance:
                    return "PP_local_" + App.garrilixStaffId + "_" + localDocumentId + "_Signature.jpg";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
		/// Generates a file name for the signature controller. Used for saving temp signature.
		/// </summary>
		/// <param name="localDocumentId">Local document id</param>
		/// <param name="documentType">Type of the document</param>
		public static string GetGarrilixSignatureFileName(int localDocumentId, BaseDocumentType documentType)
        {
            // Uses the client id instead of the staff id and has no "local" marker. For example,
            // client 5, id 3, proof of performance gives "PP_5_3_Signature.jpg".
            switch (documentType)
            {
                case BaseDocumentType.DeliveryNote:
                    return "DN_" + App.clientId + "_" + localDocumentId + "_Signature.jpg";
                case BaseDocumentType.ProofOfPerformance:
                    return "PP_" + App.clientId + "_" + localDocumentId + "_Signature.jpg";
                default:
                    return string.Empty;
            }
        }
    }
}
