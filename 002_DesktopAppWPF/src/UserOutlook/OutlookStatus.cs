namespace UserOutlook
{
    /// <summary>
    /// Result of an Outlook import or export.
    /// </summary>
    public enum OutlookStatus
    {
        SUCCESS,
        WARNING,
        EXCEPTION,
        PATH_INVALID
    }
}
