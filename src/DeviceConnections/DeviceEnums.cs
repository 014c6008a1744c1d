namespace DeviceConnections
{
    public enum DevicesType
    {
        Kimaldi
    }

    public enum TimeTrackDevicesType
    {
        NotTimeTrackDevice
    }

    public enum LastError
    {
        Error,
        ErrorConnecting,
        ErrorDisconecting,
        ErrorRestarting,
        ErrorWritingToDevice,
        ErrorBuffer
    }

    public enum DeviceResult
    {
        Success = 0,
        NotDevice
    }

    public enum KimaldiMode
    {
        FreeRun
    }

    /// <summary>
    /// Where a Kimaldi reader is plugged: the serial ports S1 and S2, or the TTL port as UART0 ('*' reads) or Wiegand ('#' reads)
    /// </summary>
    public enum DoorTypeKimaldi
    {
        Disable,
        S1,
        S2,
        UART0,
        Wiegand
    }

    public enum ReaderTypeKimaldi
    {
        WGEMIN,
        Magstripe,
        Mifare,
        MifarePromag,
        Barcode,
        HID
    }
}
