/*
 * End-to-end tests of KimaldiConnector against FakeController on loopback. Each test builds a
 * connector, connects it, drives it through the line protocol, and waits up to 5 s for each
 * expected event in a BlockingCollection. Every FakeController binds the same fixed ports, which
 * is why parallel test runs are turned off for the whole assembly.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Threading;
using DeviceConnections;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KimaldiConnectorForm.Tests
{
    /// <summary>
    /// Each test drives a real KimaldiConnector, as the access-control program does, against a FakeController on 127.0.0.1
    /// </summary>
    public class KimaldiConnectorTests
    {
        /// <summary>
        /// Keys the KSP addresses by device id "1", "2", and so on, in order, all under application
        /// 1. Nodes(1, 2) maps "1" to node 1 and "2" to node 2, the ids that the UDP tests expect
        /// back in events.
        /// </summary>
        private static Hashtable Nodes(params byte[] nodeIds)
        {
            Hashtable nodes = new Hashtable();
            for (int i = 0; i < nodeIds.Length; i++)
                nodes.Add((i + 1).ToString(), new KSPAdress { AppId = 1, NodeId = nodeIds[i] });
            return nodes;
        }

        private static KimaldiConnector NewConnector(bool udp, Hashtable doorDevices = null, bool button = false, Hashtable nodes = null)
        {
            return new KimaldiConnector("1", "Entrance", "Hall", "127.0.0.1", 1001, doorDevices ?? new Hashtable(), DeviceConnection.KimaldiCardType.Data8H, button,
                                        nodes ?? Nodes(1), udp, false, true, false, false, false, false, 0, false, 0, 0, 0, false, false, 0, true);
        }

        /// <summary>
        /// Only for TCP. It consumes the SETUP 0 line the connector sends on connecting (0 being
        /// KimaldiMode.FreeRun, the enum's first member), so that later ReadLine calls see only
        /// what the test itself triggers.
        /// </summary>
        private static KimaldiConnector Connected(FakeController controller, KimaldiConnector connector)
        {
            Assert.True(connector.ConnectEthernet());
            Assert.Equal("SETUP 0", controller.ReadLine());
            return connector;
        }

        /// <summary>
        /// Fails the test with a message if nothing comes within 5 s, instead of blocking forever.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> events)
        {
            T e;
            Assert.True(events.TryTake(out e, 5000), "no event within 5 s");
            return e;
        }

        [Fact]
        public void ConnectEthernet_OverTcp_SetsTheControllerToFreeRun()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false));
                Assert.True(connector.Connected);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// With nothing listening on 1001, opening the TCP port fails. The event's text holds both
        /// GetStringFromLastError's ErrorConnecting sentence and the connector's open-port detail.
        /// </summary>
        [Fact]
        public void ConnectEthernet_WithNothingListening_ReturnsFalseAndReportsTheError()
        {
            KimaldiConnector connector = NewConnector(false);
            BlockingCollection<DeviceConnErrorEventArgs> errors = new BlockingCollection<DeviceConnErrorEventArgs>();
            connector.OnErrorConnectingDevice += (sender, e) => errors.Add(e);

            Assert.False(connector.ConnectEthernet());

            DeviceConnErrorEventArgs error = Next(errors);
            Assert.Equal("1", error.IdDevice);
            Assert.Contains("Error connecting to device 1", error.Error);
            Assert.Contains("Error Code Open Port", error.Error);
        }

        /// <summary>
        /// Each node gets its own SETUP line prefixed with appId and nodeId, in whichever order the
        /// connector sends them, so the two lines are sorted before comparing.
        /// </summary>
        [Fact]
        public void ConnectEthernet_OverUdp_SetsUpEachKspNode()
        {
            using (FakeController controller = new FakeController(true))
            {
                KimaldiConnector connector = NewConnector(true, nodes: Nodes(1, 2));

                Assert.True(connector.ConnectEthernet());

                string[] setups = { controller.ReadLine(), controller.ReadLine() };
                Assert.Equal(new[] { "1 1 SETUP 0", "1 2 SETUP 0" }, setups.OrderBy(line => line));
                connector.Disconnect();
            }
        }

        /// <summary>
        /// No connection is made. The unsupported call still returns an empty table and reports the
        /// default-branch message of GetStringFromLastError.
        /// </summary>
        [Fact]
        public void OperationTheKimaldiLacks_ReportsTheErrorAndReturnsItsDefault()
        {
            KimaldiConnector connector = NewConnector(false);
            BlockingCollection<DeviceConnErrorEventArgs> errors = new BlockingCollection<DeviceConnErrorEventArgs>();
            connector.OnErrorConnectingDevice += (sender, e) => errors.Add(e);

            DataTable users = connector.GetAllUserInfo(true, false, false);

            Assert.Equal(0, users.Rows.Count);
            Assert.Equal("Error on device 1", Next(errors).Error);
        }

        /// <summary>
        /// TTL-port reads arrive as TRACK lines whose first character picks the door ('*' for
        /// UART0, '#' for Wiegand). Both doors map to the same reader, so only the reader type
        /// changes how the rest is decoded into the expected number.
        /// </summary>
        [Theory]
        [InlineData(ReaderTypeKimaldi.WGEMIN, "*133156331854", DoorTypeKimaldi.UART0, "12345678")]
        [InlineData(ReaderTypeKimaldi.Mifare, "#3735928559", DoorTypeKimaldi.Wiegand, "3735928559")]
        [InlineData(ReaderTypeKimaldi.Magstripe, "*12345=6789", DoorTypeKimaldi.UART0, "12345")]
        [InlineData(ReaderTypeKimaldi.Barcode, "*F12345678901234", DoorTypeKimaldi.UART0, "1234567890123")]
        [InlineData(ReaderTypeKimaldi.HID, "#1001655715053", DoorTypeKimaldi.Wiegand, "123456789")]
        [InlineData(ReaderTypeKimaldi.MifarePromag, "*313249263", DoorTypeKimaldi.UART0, "2882400136")]
        public void CardReadOnTheTtlPort_IsDecodedByTheDoorsReaderType(ReaderTypeKimaldi reader, string track, DoorTypeKimaldi door, string number)
        {
            Hashtable doors = new Hashtable { { DoorTypeKimaldi.UART0, reader }, { DoorTypeKimaldi.Wiegand, reader } };
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false, doors));
                BlockingCollection<CardVerifyKimaldiEventArgs> cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
                connector.OnCardVerifyKimaldi += (sender, e) => cards.Add(e);

                controller.Send("TRACK " + track);

                CardVerifyKimaldiEventArgs card = Next(cards);
                Assert.Equal(door, card.DoorType);
                Assert.Equal(number, card.Number10H);
                Assert.Equal("1", card.IdDevice);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Serial reads arrive as UART lines whose first number picks the port, 0 giving S1 and 1
        /// giving S2 in these rows. The data keeps the reader's own framing, control characters
        /// included.
        /// </summary>
        [Theory]
        [InlineData(0, ReaderTypeKimaldi.WGEMIN, "\u00020A00BC614E\u0003", DoorTypeKimaldi.S1, "12345678")]
        [InlineData(1, ReaderTypeKimaldi.Magstripe, ";12345=6789?", DoorTypeKimaldi.S2, "12345")]
        [InlineData(0, ReaderTypeKimaldi.Mifare, "\u0002DEADBEEF4C\u0003", DoorTypeKimaldi.S1, "3735928559")]
        [InlineData(1, ReaderTypeKimaldi.MifarePromag, "\u000212ABCDEF4C\u0003", DoorTypeKimaldi.S2, "2882400136")]
        [InlineData(0, ReaderTypeKimaldi.Barcode, "F12345678901234", DoorTypeKimaldi.S1, "1234567890123")]
        public void CardReadOnASerialPort_IsDecodedByTheDoorsReaderType(int uart, ReaderTypeKimaldi reader, string data, DoorTypeKimaldi door, string number)
        {
            Hashtable doors = new Hashtable { { DoorTypeKimaldi.S1, reader }, { DoorTypeKimaldi.S2, reader } };
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false, doors));
                BlockingCollection<CardVerifyKimaldiEventArgs> cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
                connector.OnCardVerifyKimaldi += (sender, e) => cards.Add(e);

                controller.Send("UART " + uart + " I " + data);

                CardVerifyKimaldiEventArgs card = Next(cards);
                Assert.Equal(door, card.DoorType);
                Assert.Equal(number, card.Number10H);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Only UART0 has a reader, so the Wiegand TRACK and the S2 UART line must be dropped.
        /// Lines on the one TCP connection are handled in order, so once the UART0 read's event
        /// arrives the two earlier lines are done, and the empty collection proves they raised
        /// nothing.
        /// </summary>
        [Fact]
        public void CardReadOnADoorWithNoReader_IsIgnored()
        {
            Hashtable doors = new Hashtable { { DoorTypeKimaldi.UART0, ReaderTypeKimaldi.Magstripe } };
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false, doors));
                BlockingCollection<CardVerifyKimaldiEventArgs> cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
                connector.OnCardVerifyKimaldi += (sender, e) => cards.Add(e);

                controller.Send("TRACK #3735928559");
                controller.Send("UART 1 I \u0002DEADBEEF4C\u0003");
                controller.Send("TRACK *12345");

                Assert.Equal("12345", Next(cards).Number10H);
                Assert.Empty(cards);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Node 2's read is reported under device id "2", while ConnectorIdDevice keeps the
        /// connector's own id "1". The single ReadLine gives the fake the connector's endpoint,
        /// which it needs before it can Send.
        /// </summary>
        [Fact]
        public void CardReadOverUdp_NamesTheNodesDevice()
        {
            Hashtable doors = new Hashtable { { DoorTypeKimaldi.Wiegand, ReaderTypeKimaldi.Mifare } };
            using (FakeController controller = new FakeController(true))
            {
                KimaldiConnector connector = NewConnector(true, doors, nodes: Nodes(1, 2));
                BlockingCollection<CardVerifyKimaldiEventArgs> cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
                connector.OnCardVerifyKimaldi += (sender, e) => cards.Add(e);
                Assert.True(connector.ConnectEthernet());
                controller.ReadLine();

                controller.Send("1 2 TRACK #3735928559");

                CardVerifyKimaldiEventArgs card = Next(cards);
                Assert.Equal("2", card.IdDevice);
                Assert.Equal("1", card.ConnectorIdDevice);
                Assert.Equal("3735928559", card.Number10H);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Over TCP, DIGITAL 5 sets inputs 1 and 3. With buttons on, each set input opens a relay
        /// one below its number for 20 s (relay 2, then relay 0), and the button event names "101",
        /// 5 in binary. Over UDP, the two ReadLines skip both SETUP lines; DIGITAL 1 from node 2
        /// opens relay 0 on that node, and the button event names device "2".
        /// </summary>
        [Fact]
        public void DigitalInput_WithButtons_IsReportedAndOpensItsDoors()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false, button: true));
                BlockingCollection<KimaldiOnDigitalInputEventArgs> inputs = new BlockingCollection<KimaldiOnDigitalInputEventArgs>();
                BlockingCollection<CardVerifyKimaldiButtonClickEventArgs> buttons = new BlockingCollection<CardVerifyKimaldiButtonClickEventArgs>();
                connector.OnKimaldiDigitalInput += (sender, e) => inputs.Add(e);
                connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => buttons.Add(e);

                controller.Send("DIGITAL 5");

                Assert.Equal("RELAY 2 20", controller.ReadLine());
                Assert.Equal("RELAY 0 20", controller.ReadLine());
                Assert.Equal("101", Next(buttons).Button);
                Next(inputs);
                Assert.Equal(new[] { 1, 0, 1, 0 }, Enumerable.Range(1, 4).Select(input => (int)connector.DigitalInput[input]));
                connector.Disconnect();
            }
            using (FakeController controller = new FakeController(true))
            {
                KimaldiConnector connector = NewConnector(true, button: true, nodes: Nodes(1, 2));
                BlockingCollection<CardVerifyKimaldiButtonClickEventArgs> buttons = new BlockingCollection<CardVerifyKimaldiButtonClickEventArgs>();
                connector.OnCardVerifyKimaldiButtonClicked += (sender, e) => buttons.Add(e);
                Assert.True(connector.ConnectEthernet());
                controller.ReadLine();
                controller.ReadLine();

                controller.Send("1 2 DIGITAL 1");

                Assert.Equal("1 2 RELAY 0 20", controller.ReadLine());
                Assert.Equal("2", Next(buttons).IdDevice);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Door 1 maps to relay 0. Door 5 and a 256 s delay are refused without sending anything:
        /// only one line is read, and had either been sent, it would come first and fail the
        /// comparison.
        /// </summary>
        [Fact]
        public void UnlockDoor_OpensTheDoorAndRefusesADoorOrTimeOutOfRange()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false));

                Assert.False(connector.UnlockDoor("1", 5, 5, false));
                Assert.False(connector.UnlockDoor("1", 256, 1, false));
                Assert.True(connector.UnlockDoor("1", 5, 1, false));

                Assert.Equal("RELAY 0 5", controller.ReadLine());
                connector.Disconnect();
            }
        }

        /// <summary>
        /// Door 2 maps to relay 1, and activate true is sent as 1.
        /// </summary>
        [Fact]
        public void SwitchRelay_SwitchesTheDoorsRelay()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false));

                Assert.True(connector.SwitchRelay("1", 2, true));

                Assert.Equal("SWITCH 1 1", controller.ReadLine());
                connector.Disconnect();
            }
        }

        /// <summary>
        /// The handler is attached after connecting, so the event that comes must follow the
        /// HOTRESET exchange, not the first connect.
        /// </summary>
        [Fact]
        public void Restart_ResetsTheNodeAndItsAnswerReportsItConnected()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false));
                BlockingCollection<string> connected = new BlockingCollection<string>();
                connector.OnConnectedDevice += (sender, idDevice) => connected.Add(idDevice);

                Assert.True(connector.Restart("1"));
                Assert.Equal("HOTRESET", controller.ReadLine());
                controller.Send("HOTRESET");

                Assert.Equal("1", Next(connected));
                connector.Disconnect();
            }
        }

        /// <summary>
        /// After Disconnect, the fake's ReadLine returns null, showing the connector closed its TCP
        /// side. The same connector then connects to a fresh controller, and the two reads must
        /// arrive once each and in order: a repeated event would make the second Next return 12345
        /// and fail.
        /// </summary>
        [Fact]
        public void Disconnect_ClosesTheConnectionAndConnectingAgainReportsEachReadOnce()
        {
            KimaldiConnector connector = NewConnector(false, new Hashtable { { DoorTypeKimaldi.UART0, ReaderTypeKimaldi.Magstripe } });
            using (FakeController controller = new FakeController(false))
            {
                Connected(controller, connector);

                Assert.True(connector.Disconnect());

                Assert.Null(controller.ReadLine());
                Assert.False(connector.Connected);
            }
            BlockingCollection<CardVerifyKimaldiEventArgs> cards = new BlockingCollection<CardVerifyKimaldiEventArgs>();
            connector.OnCardVerifyKimaldi += (sender, e) => cards.Add(e);
            using (FakeController controller = new FakeController(false))
            {
                Connected(controller, connector);

                controller.Send("TRACK *12345");
                controller.Send("TRACK *67890");

                Assert.Equal("12345", Next(cards).Number10H);
                Assert.Equal("67890", Next(cards).Number10H);
                connector.Disconnect();
            }
        }

        /// <summary>
        /// TIMEOUT must turn Connected false within 50 polls of 100 ms (5 s). Closing the
        /// connection from the controller's side must then raise OnDisconnectedDevice with id "1".
        /// </summary>
        [Fact]
        public void Link_TimeoutMarksItDownAndTheControllerClosingItIsReported()
        {
            using (FakeController controller = new FakeController(false))
            {
                KimaldiConnector connector = Connected(controller, NewConnector(false));
                BlockingCollection<string> disconnected = new BlockingCollection<string>();
                connector.OnDisconnectedDevice += (sender, idDevice) => disconnected.Add(idDevice);

                controller.Send("TIMEOUT");
                for (int i = 0; i < 50 && connector.Connected; i++)
                    Thread.Sleep(100);
                Assert.False(connector.Connected);

                controller.CloseConnection();
                Assert.Equal("1", Next(disconnected));
                connector.Disconnect();
            }
        }
    }
}
