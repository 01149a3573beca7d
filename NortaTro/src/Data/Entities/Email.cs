using System;
using Newtonsoft.Json;
using SQLite;
using NortaTro.Enums;

namespace NortaTro.Data.Entities
{
    /// <summary>
    /// Outgoing email row kept in step with the server.
    /// </summary>
    [Table("Email")]
    public class Email : IEntityWithIdAndGarrilixId
    {
        /// <summary>
        /// Gets or sets the Id.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the garrilix identifier.
        /// </summary>
        /// <value>
        /// The garrilix identifier.
        /// </value>
        public int GarrilixId { get; set; }

        /// <summary>
        /// Gets or sets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public int ClientId { get; set; }

        /// <summary>
        /// Gets or sets the sender.
        /// </summary>
        /// <value>
        /// The sender.
        /// </value>
        public string Sender { get; set; }

        /// <summary>
        /// Gets or sets the recipient.
        /// </summary>
        /// <value>
        /// The recipient.
        /// </value>
        public string Recipient { get; set; }

        /// <summary>
        /// Gets or sets the temporary cc.
        /// </summary>
        /// <value>
        /// The temporary cc.
        /// </value>
        public string cc { get; set; }

        /// <summary>
        /// Gets or sets the temporary BCC.
        /// </summary>
        /// <value>
        /// The temporary BCC.
        /// </value>
        public string bcc { get; set; }

        /// <summary>
        /// Gets or sets the subject.
        /// </summary>
        /// <value>
        /// The subject.
        /// </value>
        public string Subject { get; set; }

        /// <summary>
        /// Gets or sets the body.
        /// </summary>
        /// <value>
        /// The body.
        /// </value>
        public string Body { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        /// <value>
        /// The state.
        /// </value>
        public byte State { get; set; }

        /// <summary>
        /// Gets or sets the informaion.
        /// </summary>
        /// <value>
        /// The informaion.
        /// </value>
        public string Info { get; set; }

        /// <summary>
        /// Gets or sets the staff identifier.
        /// </summary>
        /// <value>
        /// The staff identifier.
        /// </value>
        public int? StaffId { get; set; }

        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Nullable. Null means the email is not tied to an address.
        /// </summary>
        public int? AddressId { get; set; }

        /// <summary>
        /// Gets or sets the base document type.
        /// </summary>
        /// <value>
        /// The base document type.
        /// </value>
        public BaseDocumentType? BaseDocumentType { get; set; }

        /// <summary>
        /// Gets or sets the base document identifier.
        /// </summary>
        /// <value>
        /// The base document identifier.
        /// </value>
        public int? BaseDocumentId { get; set; }

        /// <summary>
        /// Gets or sets the foreign identifier.
        /// </summary>
        /// <value>
        /// The foreign identifier.
        /// </value>
        public string ForeignId { get; set; }

        /// <summary>
        /// Non-nullable, so a row that was never set stores DateTime.MinValue, not null.
        /// </summary>
        public DateTime Created { get; set; }

        /// <summary>
        /// Creating user. ModUserId below records the last modifying user separately.
        /// </summary>
        public int CreatedUserId { get; set; }

        /// <summary>
        /// Gets or sets the send date.
        /// </summary>
        /// <value>
        /// The send date.
        /// </value>
        public DateTime SendDate { get; set; }

        /// <summary>
        /// Non-nullable, unlike the nullable ModTime on Order and OrderPos.
        /// </summary>
        public DateTime ModTime { get; set; }

        /// <summary>
        /// User of the last change. It travels with ModTime.
        /// </summary>
        public int ModUserId { get; set; }

        /// <summary>
        /// Get or set the attachment name.
        /// </summary>
        /// <value>
        /// The attachment name.
        /// </value>
        public string AttachmentName { get; set; }
    }
}
