namespace Ixvevo.Bridge.Client.SDKs.PsdrSDK.Enums
{
    /// <summary>
    /// Commands SetPrinterInfoAsync applies to a print queue.
    /// </summary>
    public enum PrintCommands
    {
        ClearPrintJobs = 1,
        SetPrinterOnline = 2,
        ResumePrinter = 3
    }
}
