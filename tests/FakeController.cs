using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace KimaldiConnectorForm.Tests
{
    /// <summary>
    /// Plays the Kimaldi controller on 127.0.0.1, in the stand-in SDK's line protocol: over TCP on 1001, over UDP on 6001
    /// </summary>
    public sealed class FakeController : IDisposable
    {
        /// <summary>
        /// Also used as the socket receive timeout, so ReadLine throws instead of blocking when
        /// nothing arrives.
        /// </summary>
        private const int TimeoutMs = 5000;
        private readonly TcpListener _listener;
        private readonly UdpClient _udp;
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;
        /// <summary>
        /// Filled by each UDP receive with the sender's endpoint; Send replies there.
        /// </summary>
        private IPEndPoint _connector;

        public FakeController(bool udp)
        {
            if (udp)
            {
                _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 6001));
                _udp.Client.ReceiveTimeout = TimeoutMs;
            }
            else
            {
                _listener = new TcpListener(IPAddress.Loopback, 1001);
                _listener.Start();
            }
        }

        /// <summary>
        /// The next line the connector sends; null once it closes the TCP connection
        /// </summary>
        public string ReadLine()
        {
            // Only the trailing newline is stripped; the appId and nodeId prefix stays in the
            // returned line.
            if (_udp != null)
                return Encoding.ASCII.GetString(_udp.Receive(ref _connector)).TrimEnd('\n');
            Accept();
            // Returns null once the connector has closed its side, which the disconnect test
            // asserts.
            return _reader.ReadLine();
        }

        public void Send(string line)
        {
            if (_udp != null)
            {
                byte[] datagram = Encoding.ASCII.GetBytes(line + "\n");
                _udp.Send(datagram, datagram.Length, _connector);
                return;
            }
            Accept();
            _writer.WriteLine(line);
        }

        /// <summary>
        /// Closes the TCP connection from the controller's side
        /// </summary>
        public void CloseConnection()
        {
            // Needs an earlier ReadLine or Send to have accepted the connection; until then
            // _client is null.
            _client.Close();
        }

        private void Accept()
        {
            if (_client != null)
                return;
            // Waits on the async accept so that a connector which never connects fails after 5 s
            // with a TimeoutException instead of blocking the test run.
            Task<TcpClient> accept = _listener.AcceptTcpClientAsync();
            if (!accept.Wait(TimeoutMs))
                throw new TimeoutException("the connector did not connect");
            _client = accept.Result;
            _client.ReceiveTimeout = TimeoutMs;
            _reader = new StreamReader(_client.GetStream(), Encoding.ASCII);
            _writer = new StreamWriter(_client.GetStream(), Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
        }

        /// <summary>
        /// Closing the sockets and stopping the listener frees the fixed ports for the next test's
        /// FakeController.
        /// </summary>
        public void Dispose()
        {
            if (_udp != null)
                _udp.Close();
            if (_client != null)
                _client.Close();
            if (_listener != null)
                _listener.Stop();
        }
    }
}
