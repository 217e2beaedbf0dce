/*
 * Enumerations for the services the driver can connect to and the states it reports, including
 * error outcomes.
 */
namespace WinFormBle
{
    public enum ConnectingService
    {
        Puulse,
        Temp,
        HeartRate,
        Battery
    }

    public enum DriverState
    {
        /// <summary>
        /// Undefined is 0, so it is the value of an unassigned DriverState field.
        /// </summary>
        Undefined,
        NotFound,
        Scanning,
        Connecting,
        Found,
        Discovery,
        DataStreaming,
        Disconnected,
        BluetoothIsOff,
        IsNotReachable,
        FailedToConnect,
        CannotConnectService,
        ServiceAccessIsNotGranted,
        RestrictedService,
        FailedToReadCharacteristic,
        Connected,
        NotificationError,
        UnauthorisedAccess,
        SubscribeError,
        UnsubscribeError
    }
}
