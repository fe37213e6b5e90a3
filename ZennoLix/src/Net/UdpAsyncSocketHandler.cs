/*
 * Sends one UDP datagram, with broadcast allowed, to a given endpoint, then reuses the same
 * SocketAsyncEventArgs to keep receiving replies, raising Received with each one decoded as UTF-8
 * text. The constructor prepares the socket and args, and SendAsync starts the send. When the send
 * completes, the args switch from the send handler to the receive handler. Receiving continues
 * until Close or disposal sets m_close, and a failed send closes the handler. m_lock serializes
 * receive callbacks with Close.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

namespace ZennoLix.Net
{
	public class UdpAsyncSocketHandler : IDisposable
	{
		private Socket m_socket = null;
		private SocketAsyncEventArgs m_socketCompleteEventArgs = null;
		/// <summary>
		/// Held by both Close and OnRecvCompleted, so disposal cannot run while a callback is
		/// raising Received.
		/// </summary>
		private Object m_lock = new Object();
		private bool m_close = false;

		public event RequestReceiveHandler Received;
		public delegate void RequestReceiveHandler(string response);

		public UdpAsyncSocketHandler(byte[] request, IPEndPoint remoteEndPoint)
		{
			if (m_socket == null)
			{
				m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				m_socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
			}
			if (m_socketCompleteEventArgs == null)
			{
				m_socketCompleteEventArgs = new SocketAsyncEventArgs();
			}
			m_socketCompleteEventArgs.SetBuffer(request, 0, request.Length);
			m_socketCompleteEventArgs.UserToken = m_socket;
			m_socketCompleteEventArgs.RemoteEndPoint = remoteEndPoint;
			m_socketCompleteEventArgs.Completed += OnSendCompleted;
		}

		public void SendAsync()
		{
			if (m_socket != null && m_socketCompleteEventArgs != null)
			{
				// A false return means the send finished synchronously and Completed will not
				// fire, so the handler is invoked directly.
				if (!m_socket.SendToAsync(m_socketCompleteEventArgs))
					OnSendCompleted(m_socket, m_socketCompleteEventArgs);
			}
		}

		public void Close()
		{
			lock (m_lock)
			{
				Dispose(true);
			}
		}

		private void OnSendCompleted(object sender, SocketAsyncEventArgs e)
		{
			if (e.SocketError == SocketError.Success)
			{
				if (e.LastOperation == SocketAsyncOperation.SendTo)
				{
					byte[] buffer = new byte[4096];

					Socket _receiveSocket = e.UserToken as Socket;
					e.SetBuffer(buffer, 0, buffer.Length);
					// Swapping handlers routes every later completion of these same args to the
					// receive path.
					e.Completed -= OnSendCompleted;
					e.Completed += OnRecvCompleted;
					if (!_receiveSocket.ReceiveFromAsync(e))
						OnRecvCompleted(_receiveSocket, e);
				}
			}
			else
			{
				Close();
			}
		}

		private void OnRecvCompleted(object sender, SocketAsyncEventArgs e)
		{
			lock (m_lock)
			{
				if (!m_close)
				{
					Socket _receiveSocket = sender as Socket;
					// While each receive finishes synchronously with data, the loop handles it
					// here. Once ReceiveFromAsync returns true, the receive is pending and its
					// completion re-enters this method. A zero-byte result ends the loop.
					while (e.BytesTransferred > 0)
					{
						string response = Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred);
						if (Received != null) Received(response);
						// again
						if (m_close || _receiveSocket.ReceiveFromAsync(e)) break;
					}
				}
			}
		}

		#region IDisposable 成员

		~UdpAsyncSocketHandler()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
		{
			// After the first successful teardown, later calls from Close, Dispose or the
			// finalizer return at once.
			if (m_close) return;

			if (m_socket != null && m_socketCompleteEventArgs != null)
			{
				try
				{
					m_socketCompleteEventArgs.Completed -= OnRecvCompleted;
					m_socketCompleteEventArgs.Dispose();

					if (m_socket.Connected)
						m_socket.Shutdown(SocketShutdown.Both);
				}
				catch (Exception) { }
				finally
				{
					try
					{
						m_socket.Close();
					}
					catch (SocketException) { }

					m_socket = null;
					m_socketCompleteEventArgs = null;

					m_close = true;
				}
			}

			// Only the Close path passes true, so the finalizer is skipped once the object has
			// been closed explicitly.
			if (disposing)
				GC.SuppressFinalize(this);
		}

		void IDisposable.Dispose()
		{
			Close();
		}

		#endregion
	}
}
