/*
 * Wraps a TCP socket and its network stream so that at most one underlying read is pending at a
 * time. A BeginRead call while a read is outstanding only swaps the target buffer and callback, so
 * a pooled stream's pending read is picked up by its next owner. Data arrives in a private
 * 1024-byte buffer and is copied to the owner's buffer in EndRead. The session object can be set
 * once, and Detach marks a stream as pooled.
 */
using System;
using System.Net.Sockets;
using Privitix.Nmea;
using Privitix.Geo;
using Privitix.Threading;

using WelmeRel.Client;

namespace WelmeRel.Client
{
	internal class GateStream
	{
		private NetworkStream m_stream = null;
		private TcpClient m_tcpClient = null;
		/// <summary>
		/// Set only once; later assignments are ignored, so a reused stream keeps the session from
		/// its first login.
		/// </summary>
		private FRSES m_frses = null;
		private bool m_bReused = false;
		private bool m_bBeginReadCalled = false;
		private System.AsyncCallback m_readCallback = null;
		private byte[] m_arrClientBuffer = null;
		private byte[] m_arrReadBuffer = new byte[1024];

		public GateStream(NetworkStream stream, TcpClient tcpClient)
		{
			m_stream = stream;
			m_tcpClient = tcpClient;
		}
		public FRSES FRSES
		{
			get {return m_frses;}
			set 
			{
				if (m_frses == null)
				{
					m_frses = value;
				}
			}
		}
		public void Detach()
		{
			m_readCallback = null;
			m_bReused = true;
		}
		public bool Reused
		{
			get {return m_bReused;}
		}
		public void Write(byte[] arrBuffer, int iOffset, int iSize)
		{
			m_stream.Write(arrBuffer, iOffset, iSize);
		}
		public void Close()
		{
			m_stream.Close();
			m_tcpClient.Close();
		}
		public void Flush()
		{
			m_stream.Flush();
		}

		/// <summary>
		/// Reports true only when bytes are already waiting to be read, and false when none are
		/// waiting or the stream cannot be obtained.
		/// </summary>
		public bool Connected
		{
			get 
			{
				bool bConnected = true;
				try
				{
					bConnected = m_tcpClient.GetStream().DataAvailable;
				}
				catch (Exception)
				{
					bConnected = false;
				}
				return bConnected;
			}
		}
		public void BeginRead(byte[] arrBuffer, int iOffset, int iSize, System.AsyncCallback callback, object oState)
		{
			m_readCallback = callback;
			m_arrClientBuffer = arrBuffer;
			if (!m_bBeginReadCalled)
			{
				// Marked before the read starts: a read that completes at once clears the mark in
				// m_Read, and its callback's next BeginRead must then start a new read.
				m_bBeginReadCalled = true;
				m_stream.BeginRead(m_arrReadBuffer, 0, m_arrReadBuffer.Length, new System.AsyncCallback(m_Read), null);
			}
		}
		/// <summary>
		/// Copies into the owner's buffer from offset 0, so that buffer must hold up to 1024 bytes;
		/// a 300-byte read fills bytes 0 to 299.
		/// </summary>
		public int EndRead(System.IAsyncResult result)
		{
			
			int iLength = m_stream.EndRead(result);
			System.Array.Copy(m_arrReadBuffer, 0, m_arrClientBuffer, 0, iLength);
			return iLength;
		}

		/// <summary>
		/// The completion result is passed through unchanged, so the owner's EndRead ends the
		/// underlying read; with no callback set (a detached stream) the completion is dropped.
		/// </summary>
		private void m_Read(IAsyncResult oState)
		{
			m_bBeginReadCalled = false;
			if (m_readCallback != null)
				m_readCallback(oState);
		}

	}
}
