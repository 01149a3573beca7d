namespace NortaTro.Enums
{
    /// <summary>
    /// Mobile settings by their server alias: the names are compared with SysMobileSetting.Alias.
    /// </summary>
    public enum SysMobileSettingEnum
    {
        WageTypeDefault,
        WageTypeVisible,
        EditTime,
        EditAmountDaysInPast,
        DisplayDaysInPast,
        HideArticlePrice,
        EditHeaderDeliveryNote,
        EditFooterDeliveryNote,
        DelNoteHeaderText,
        DelNoteFooterText,
        EmailSenderAddress,
        EmailSenderAddressFromStaff,
        EmailSubject,
        EmailSubjectWithoutDocument,
        EmailTextWithAttachment,
        EmailTextWithLink,
        EmailTextFooter,
        EnableDocusFromProofsOfPerformance,
        EnableTempTeams,
        CustomerInternalState,
        EditHeaderProofOfPerformance,
        EditFooterProofOfPerformance
    }
}
