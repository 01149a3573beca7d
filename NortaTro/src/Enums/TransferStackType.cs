/*
 * Lists each kind of queued upload: an insert, update or delete of one record type, or an action
 * such as sending a mail or creating a PDF.
 */
namespace NortaTro.Enums
{
    /// <summary>
    /// Kind of a queued upload in TransferStack; stored as its integer value, so members are only ever added at the end.
    /// </summary>
    public enum TransferStackType
    {
        /// <summary>
        /// Members have no explicit values, so numbering starts here at 0 and runs to 44 for
        /// CreatePdfToPoP. Inserting or reordering a member would shift every stored value after
        /// it.
        /// </summary>
        InsertWage,
        UpdateWage,
        InsertDeliveryNote,
        UpdateDeliveryNote,
        InsertDeliveryNotePosition,
        UpdateDeliveryNotePosition,
        InsertProofOfPerformance,
        UpdateProofOfPerformance,
        InsertProofOfPerformancePosition,
        UpdateProofOfPerformancePosition,
        InsertProofOfPerformanceChecklistAssign,
        UpdateProofOfPerformanceChecklistAssign,
        InsertDocu,
        UpdateDocu,
        DeleteDocu,
        InsertDocuFile,
        UpdateDocuFile,
        DeleteDocuFile,
        InsertDocuAddressAssign,
        UpdateDocuAddressAssign,
        DeleteDocuAddressAssign,
        InsertDocuAttributeAssign,
        DeleteDocuAttributeAssign,
        InsertDocuChecklistAssign,
        UpdateDocuChecklistAssign,
        InsertOrderMemberAssign,
        UpdateOrderMemberAssign,
        DeleteOrderMemberAssign,
        InsertOrder,
        InsertOrderPartialGroup,
        UpdateOrderPartialGroup,
        InsertOrderPartialGroupPosition,
        UpdateOrderPartialGroupPosition,
        InsertActivity,
        InsertFile,
        UpdateFile,
        InsertStaffLocalSetting,
        UpdateStaffLocalSetting,
        InsertStaffLocation,
        /// <summary>
        /// Staff and appointments only have Update kinds, and InsertDocuAttributeAssign has no
        /// Update pair.
        /// </summary>
        UpdateStaff,
        UpdateAppointment,
        UpdateAppointmentStaffAssign,
        SendEmail,
        CreatePdfToDelNote,
        CreatePdfToPoP
    }
}
