namespace Ixvevo.Bridge.Client.SDKs.WindowsNTSDK
{
    /// <summary>
    /// Service states as WindowsNTHelper.GetNTServiceStatusAsync returns them.
    /// </summary>
    public static class NTServiceState
    {
        public const ulong ENServiceStopped = 1;
        public const ulong ENServiceStartPending = 2;
        public const ulong ENServiceStopPending = 3;
        public const ulong ENServiceRunning = 4;
    }
}
