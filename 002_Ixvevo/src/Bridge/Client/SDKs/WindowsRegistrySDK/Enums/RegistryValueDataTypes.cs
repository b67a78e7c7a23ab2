namespace Ixvevo.Bridge.Client.SDKs.WindowsRegistrySDK.Enums
{
    /// <summary>
    /// Registry value types, with their Windows numbers as they go on the wire.
    /// </summary>
    public enum RegistryValueDataTypes
    {
        REG_NONE = 0,
        REG_SZ = 1,
        REG_EXPAND_SZ = 2,
        REG_BINARY = 3,
        REG_DWORD = 4,
        REG_MULTI_SZ = 7,
        REG_QWORD = 11
    }
}
