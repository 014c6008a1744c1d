// Stand-in for the BioNet class of Kimaldi's SDK, which can't be had here: a BioMax2 spoken to over
// one TCP connection in plain text lines (see the README). Only the members KimaldiConnector calls.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kimaldi
{
    public class BioNet
    {
        public delegate void AnsInputUARTEventHandler(byte NumUART, string Ins, string Data);
        public delegate void OnTrackEventHandler(string Track);
        public delegate void NodeTimeOutEventHandler();
        public delegate void OnDigitalInputEventHandler(byte DigInput);
        public delegate void AnsHotResetEventHandler();

        public event AnsInputUARTEventHandler AnsInputUART;
        public event OnTrackEventHandler OnTrack;
        public event NodeTimeOutEventHandler NodeTimeOut;
        public event OnDigitalInputEventHandler OnDigitalInput;
        public event AnsHotResetEventHandler AnsHotReset;
        public event EventHandler TCPClose;

        private TcpClient _client;
        private StreamWriter _writer;
        private volatile bool _open;

        public byte OpenPortTCP(string ip, int remotePort, int localPort)
        {
            try
            {
                _client = new TcpClient(new IPEndPoint(IPAddress.Any, localPort));
                _client.Connect(ip, remotePort);
            }
            catch (SocketException)
            {
                _client?.Close();
                return 1;
            }
            NetworkStream stream = _client.GetStream();
            _writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
            _open = true;
            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
            new Thread(() => Receive(reader)) { IsBackground = true }.Start();
            return 0;
        }

        public byte ClosePort()
        {
            _open = false;
            if (_client != null)
                _client.Close();
            return 0;
        }

        public byte SetUpBiomax2(byte mode)
        {
            return Send("SETUP " + mode);
        }

        public byte HotReset()
        {
            return Send("HOTRESET");
        }

        public byte ActivateRelay(byte relay, byte seconds)
        {
            return Send("RELAY " + relay + " " + seconds);
        }

        public byte SwitchRelay(byte relay, bool on)
        {
            return Send("SWITCH " + relay + " " + (on ? 1 : 0));
        }

        public byte TestNodeLink()
        {
            return (byte)(_open ? 0 : 1);
        }

        public byte ClearCrashInfo()
        {
            return 0;
        }

        private byte Send(string line)
        {
            if (!_open)
                return 1;
            try
            {
                _writer.WriteLine(line);
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        private void Receive(StreamReader reader)
        {
            string line;
            try
            {
                while ((line = reader.ReadLine()) != null)
                    ControllerLine.Dispatch(line, track => OnTrack?.Invoke(track), (numUart, ins, data) => AnsInputUART?.Invoke(numUart, ins, data),
                        digInput => OnDigitalInput?.Invoke(digInput), () => AnsHotReset?.Invoke(), () => NodeTimeOut?.Invoke());
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // the port was closed here
            }
            if (_open)
            {
                _open = false;
                TCPClose?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
