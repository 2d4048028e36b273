namespace IAStorUtil
{
    /// <summary>
    /// How serious a storage event is; decides its balloon's icon and whether it is shown.
    /// </summary>
    public enum EventSeverity
    {
        Info,
        Success,
        Warning,
        Error,
        Critical,
        Clear
    }
}
