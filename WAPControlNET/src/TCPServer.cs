/*
 * Wraps a listening socket that serves one client at a time. ListenForData blocks until a client
 * connects, reads its request and keeps that client's socket in a field, so SendDataToClient and
 * CloseConnection answer the same client afterwards. OpenListeningSocket must run before
 * ListenForData. StopServer stops the listener, which ends a blocked accept with an interrupted
 * socket error.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

namespace WAPControlNET
{
    /// <summary>
    /// One received request: its raw text and the client's endpoint as text.
    /// </summary>
    class RequestData
    {
        public string Request;
        public string IPAddress;
    }

    class TCPServer
    {
        private TcpListener _listener;
        /// <summary>
        /// Socket of the most recently accepted client; each accept replaces it.
        /// </summary>
        private Socket _socket;

        public TCPServer()
        {
        }

        public bool OpenListeningSocket(int port)
        {
            // IPAddress.Any listens on every local interface.
            _listener = new System.Net.Sockets.TcpListener(IPAddress.Any, port);

            try
            {
                _listener.Start();
            }
            catch (SocketException e)
            {
                MessageBox.Show("An error occured while starting the server: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
            return true;
        }

        public RequestData ListenForData()
        {
            RequestData rd = new RequestData();

            try
            {
                _socket = _listener.AcceptSocket();
            }
            catch (SocketException e)
            {
                // Interrupted is what a blocked accept gets when StopServer stops the listener, so
                // that shutdown returns null without a message.
                if (e.SocketErrorCode != System.Net.Sockets.SocketError.Interrupted)
                {
                    MessageBox.Show("An error occured while waiting for connections: " + e.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return null;
            }

            if (_socket.Connected)
            {
                // One Receive into 4096 bytes is made, so only what arrived in that first read, up
                // to 4096 bytes, becomes the request.
                byte[] buffer = new byte[4096];
                int received = 0;
                try
                {
                    received = _socket.Receive(buffer);
                    rd.IPAddress = _socket.RemoteEndPoint.ToString();
                }
                catch (SocketException)
                {
                    // The client hung up before its request was read: it is served as an empty request.
                }
                // ASCII decoding turns bytes above 127 into '?'; zero bytes received give an empty
                // string, which ProcessRequest answers with null.
                rd.Request = Encoding.ASCII.GetString(buffer, 0, received);

                return rd;
            }
            else
            {
                return null;
            }

        }

        public bool StopServer()
        {
            if (_listener == null)
            {
                return true;
            }

            try
            {
                _listener.Stop();

                if (_socket != null && _socket.Connected == true)
                {
                    _socket.Close(500);
                }

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show("An error occured - " + e.Message);
                return false;
            }
        }

        public void SendDataToClient(string data)
        {
            // One byte per character; characters outside ASCII are sent as '?'.
            byte[] outputData = Encoding.ASCII.GetBytes(data);
            _socket.Send(outputData);
        }

        public void CloseConnection()
        {
            _socket.Close(500);
        }
    }
}
