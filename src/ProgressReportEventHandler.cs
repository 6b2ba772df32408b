namespace BelneLia.BatchPlus.Xml
{
    /// <summary>
    /// EventHanlder for progress report
    /// </summary>
    public delegate void ProgressReportEventHandler(object sender, ProgressReportEventArgs args);
}
