// Stand-in for the BioKSP class of Kimaldi's SDK, which can't be had here: KSP nodes spoken to in UDP
// datagrams of one text line each, prefixed with "<appId> <nodeId> " both ways (see the README).
// Only the members KimaldiConnector calls.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Kimaldi
{
    public class BioKSP
    {
        public delegate void AnsInputUARTEventHandler(byte uiAppId, byte uiNodeId, byte NumUART, string Ins, string Data);
        public delegate void OnTrackEventHandler(byte uiAppId, byte uiNodeId, string Track);
        public delegate void NodeTimeOutEventHandler(byte uiAppId, byte uiNodeId);
        public delegate void OnDigitalInputEventHandler(byte uiAppId, byte uiNodeId, byte DigInput);
        public delegate void AnsHotResetEventHandler(byte uiAppId, byte uiNodeId);

        public event AnsInputUARTEventHandler AnsInputUART;
        public event OnTrackEventHandler OnTrack;
        public event NodeTimeOutEventHandler NodeTimeOut;
        public event OnDigitalInputEventHandler OnDigitalInput;
        public event AnsHotResetEventHandler AnsHotReset;

        private UdpClient _udp;
        private IPEndPoint _controller;
        private volatile bool _open;

        public byte OpenPortUDP(string ip, int port)
        {
            IPAddress address;
            if (!IPAddress.TryParse(ip, out address))
                return 1;
            _controller = new IPEndPoint(address, port);
            _udp = new UdpClient(0, address.AddressFamily);
            _open = true;
            new Thread(Receive) { IsBackground = true }.Start();
            return 0;
        }

        public byte ClosePort()
        {
            _open = false;
            if (_udp != null)
                _udp.Close();
            return 0;
        }

        public byte SetUpBIOMAX2(byte appId, byte nodeId, byte mode, string text)
        {
            return Send(appId, nodeId, "SETUP " + mode);
        }

        public byte HotReset(byte appId, byte nodeId)
        {
            return Send(appId, nodeId, "HOTRESET");
        }

        public byte ActivateRelay(byte appId, byte nodeId, byte relay, byte seconds)
        {
            return Send(appId, nodeId, "RELAY " + relay + " " + seconds);
        }

        public byte SwitchRelay(byte appId, byte nodeId, byte relay, bool on)
        {
            return Send(appId, nodeId, "SWITCH " + relay + " " + (on ? 1 : 0));
        }

        private byte Send(byte appId, byte nodeId, string line)
        {
            if (!_open)
                return 1;
            try
            {
                byte[] datagram = Encoding.ASCII.GetBytes(appId + " " + nodeId + " " + line + "\n");
                _udp.Send(datagram, datagram.Length, _controller);
                return 0;
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                return 1;
            }
        }

        private void Receive()
        {
            while (_open)
            {
                IPEndPoint from = null;
                string[] words;
                try
                {
                    words = Encoding.ASCII.GetString(_udp.Receive(ref from)).Split(new[] { ' ' }, 3);
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    continue;
                }
                byte appId, nodeId;
                if (words.Length < 3 || !byte.TryParse(words[0], out appId) || !byte.TryParse(words[1], out nodeId))
                    continue;
                ControllerLine.Dispatch(words[2], track => OnTrack?.Invoke(appId, nodeId, track),
                    (numUart, ins, data) => AnsInputUART?.Invoke(appId, nodeId, numUart, ins, data),
                    digInput => OnDigitalInput?.Invoke(appId, nodeId, digInput), () => AnsHotReset?.Invoke(appId, nodeId),
                    () => NodeTimeOut?.Invoke(appId, nodeId));
            }
        }
    }
}
