/*
 * Event payloads for device connections: card reads with door, number and raw data, button
 * presses, digital-input snapshots, and connection errors carrying a time and message. Each class
 * receives every value in its constructor and exposes it through private setters, so handlers can
 * read a payload but not reassign its properties. The Kimaldi card and digital-input payloads
 * carry both IdDevice and ConnectorIdDevice, so a handler can tell the reporting node apart from
 * its connection.
 */
using System;
using System.Collections;

namespace DeviceConnections
{
    /// <summary>
    /// A card read on a door of a Kimaldi: idDevice is the node that read it, connectorIdDevice the connection's device
    /// </summary>
    public class CardVerifyKimaldiEventArgs : EventArgs
    {
        public CardVerifyKimaldiEventArgs(string idDevice, string name, string ip, DoorTypeKimaldi doorType, string number10H, string allData, string connectorIdDevice)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            DoorType = doorType;
            Number10H = number10H;
            AllData = allData;
            ConnectorIdDevice = connectorIdDevice;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public DoorTypeKimaldi DoorType { get; private set; }
        /// <summary>
        /// Kept as the string given, with no parsing or checks here.
        /// </summary>
        public string Number10H { get; private set; }
        public string AllData { get; private set; }
        public string ConnectorIdDevice { get; private set; }
    }

    public class CardVerifyKimaldiButtonClickEventArgs : EventArgs
    {
        public CardVerifyKimaldiButtonClickEventArgs(string button, string idDevice)
        {
            Button = button;
            IdDevice = idDevice;
        }

        public string Button { get; private set; }
        public string IdDevice { get; private set; }
    }

    public class KimaldiOnDigitalInputEventArgs : EventArgs
    {
        /// <summary>
        /// The Hashtable is stored by reference, not copied, so later changes by the raiser are
        /// visible through DigitalInput.
        /// </summary>
        public KimaldiOnDigitalInputEventArgs(Hashtable digitalInput, string idDevice, string connectorIdDevice)
        {
            DigitalInput = digitalInput;
            IdDevice = idDevice;
            ConnectorIdDevice = connectorIdDevice;
        }

        /// <summary>
        /// Every handler gets the same table, so a handler that adds or removes entries changes
        /// what the other handlers see.
        /// </summary>
        public Hashtable DigitalInput { get; private set; }
        public string IdDevice { get; private set; }
        public string ConnectorIdDevice { get; private set; }
    }

    public class DeviceConnErrorEventArgs : EventArgs
    {
        /// <summary>
        /// Date is whatever the raiser passes, and nothing here fills it in.
        /// </summary>
        public DeviceConnErrorEventArgs(string idDevice, string name, string ip, DateTime date, string error)
        {
            IdDevice = idDevice;
            Name = name;
            Ip = ip;
            Date = date;
            Error = error;
        }

        public string IdDevice { get; private set; }
        public string Name { get; private set; }
        public string Ip { get; private set; }
        public DateTime Date { get; private set; }
        public string Error { get; private set; }
    }
}
