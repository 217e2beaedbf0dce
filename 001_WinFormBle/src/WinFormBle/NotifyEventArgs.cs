/*
 * Event data pairing a message with its kind and the driver's state.
 */
using System;

namespace WinFormBle
{
    public enum NotifyType
    {
        StatusMessage,
        ErrorMessage
    };

    public class NotifyEventArgs : EventArgs
    {
        public string Message { set; get; }
        /// <summary>
        /// Holds the NotifyType as an int: StatusMessage is 0 and ErrorMessage is 1.
        /// </summary>
        public int Type { set; get; }
        public DriverState State { get; set; }

        public NotifyEventArgs(string message, NotifyType type, DriverState state)
        {
            this.Message = message;
            this.Type = (int)type;
            this.State = state;
        }
    }
}
