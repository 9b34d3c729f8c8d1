namespace CommonMxCommunication.DeviceStructs.Sniffer
{
    /// <summary>
    /// Function codes are even values, 0x64 to 0x70 in steps of 2. They must match the device.
    /// </summary>
    public enum SnifferFunctionCodes
    {
        HeartBeat = 0x64,                   // Heart beat (request and response) data-block
        Reserved = 0x66,                    // Reserved data-block
        InitialRequestFromSource = 0x68,    // Initial request from a source data-block
        ReceiverResponse = 0x6A,            // Receiver response data-block
        InterceptionSettings = 0x6C,        // Configuration of configured interception settings data-block
        DeviceSettingsData = 0x6E,          // Configuration of device settings data-block
        StopExchange = 0x70                 // Stopping data exchange data-block
    }
}
