// Plays the access-control program's part: creates a KimaldiConnector for device "1" (KSP node 1.1),
// prints every event it raises, connects, and sends the commands typed on standard input.
using System;
using System.Collections;
using DeviceConnections;
using KimaldiConnectorForm;

namespace KimaldiExample
{
    internal static class Program
    {
        /// <summary>
        /// Main returns 2 when the IP is missing, 1 when the Ethernet connection fails, and 0 after
        /// "quit" or the end of standard input.
        /// </summary>
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: KimaldiExample <ip> [udp]");
                return 2;
            }
            // UDP is used only when the second argument is exactly "udp". Any other value, such as
            // "UDP", leaves the connection on TCP.
            bool udp = args.Length > 1 && args[1] == "udp";
            // Maps each reader port to the reader type plugged into it. Disable has no entry.
            Hashtable doors = new Hashtable
            {
                { DoorTypeKimaldi.S1, ReaderTypeKimaldi.Mifare },
                { DoorTypeKimaldi.S2, ReaderTypeKimaldi.Magstripe },
                { DoorTypeKimaldi.UART0, ReaderTypeKimaldi.WGEMIN },
                { DoorTypeKimaldi.Wiegand, ReaderTypeKimaldi.HID }
            };
            // The key "1" matches the device id passed to the connector and used by every command
            // below, and ties that id to KSP node AppId 1, NodeId 1.
            Hashtable nodes = new Hashtable { { "1", new KSPAdress { AppId = 1, NodeId = 1 } } };
            KimaldiConnector connector = new KimaldiConnector("1", "Entrance", "Hall", args[0], 1001, doors, DeviceConnection.KimaldiCardType.Data8H, false, nodes, udp,
                                                              false, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);

            // Handlers are attached before ConnectEthernet, so events raised while connecting are
            // printed too.
            connector.OnCardVerifyKimaldi += (sender, e) => Console.WriteLine("card " + e.Number10H + " on door " + e.DoorType + " of device " + e.IdDevice);
            // Reads the inputs under keys 1 to 4. A Hashtable returns null for an absent key, and
            // null is concatenated as empty text.
            connector.OnKimaldiDigitalInput += (sender, e) => Console.WriteLine("digital inputs of device " + e.IdDevice + ": "
                                                                                + e.DigitalInput[1] + e.DigitalInput[2] + e.DigitalInput[3] + e.DigitalInput[4]);
            connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => Console.WriteLine("button " + e.Button + " on device " + e.IdDevice);
            connector.OnConnectedDevice += (sender, idDevice) => Console.WriteLine("device " + idDevice + " connected");
            connector.OnDisconnectedDevice += (sender, idDevice) => Console.WriteLine("device " + idDevice + " disconnected");
            connector.OnErrorConnectingDevice += (sender, e) => Console.WriteLine("error on device " + e.IdDevice + ": " + e.Error);

            // On failure the program exits without calling Disconnect.
            if (!connector.ConnectEthernet())
                return 1;
            Console.WriteLine("connected to " + args[0] + (udp ? " over UDP" : " over TCP")
                              + "; commands: open <door> <seconds>, on <door>, off <door>, restart, quit");

            string line;
            // The loop stops at end of input (ReadLine returns null) or at a line that trims to
            // "quit", so " quit " also ends it.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // Only spaces separate words, and RemoveEmptyEntries drops the gaps, so "open  2
                // 5" still gives three words.
                string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int door, seconds;
                // "open 2 5" passes seconds before door: UnlockDoor("1", 5, 2, false). The
                // returned value is printed as is.
                if (words.Length == 3 && words[0] == "open" && int.TryParse(words[1], out door) && int.TryParse(words[2], out seconds))
                    Console.WriteLine("open: " + connector.UnlockDoor("1", seconds, door, false));
                else if (words.Length == 2 && (words[0] == "on" || words[0] == "off") && int.TryParse(words[1], out door))
                    Console.WriteLine(words[0] + ": " + connector.SwitchRelay("1", door, words[0] == "on"));
                else if (words.Length == 1 && words[0] == "restart")
                    Console.WriteLine("restart: " + connector.Restart("1"));
                else if (words.Length > 0)
                    Console.WriteLine("commands: open <door> <seconds>, on <door>, off <door>, restart, quit");
            }
            // Reached after "quit" or end of input.
            connector.Disconnect();
            return 0;
        }
    }
}
