/*
 * Listens for device datagrams over UDP. OnStart installs the protocol using a JalneriaTcpProtocol
 * with no connection, and each client gets a JalneriaUdpConnection. Install sets server port 8500
 * and enables the listener before the base installation runs. GetDeviceID tries the legacy parser
 * first and the generation-two parser only when that yields no sentence.
 */
using WelmeRel.Online.Net.Udp;
using System;
using NLog;
using Privitix.Reflection;
using WelmeRel.Online.Net;

namespace WelmeRel.Jalneria
{
	[Loadable(Installable = true, Description = "Jalneria Protocol over UDP")]
	public class JalneriaUdpListener : UdpPoolListener
	{
		/// <summary>
		/// Holds one parser per format and supports only Reset; ReadBuffer and Write throw
		/// NotSupportedException.
		/// </summary>
		private class _Parsers : Privitix.Nmea.IPoolParser
		{
			public JalneriaTcpParser Parser1 = new JalneriaTcpParser();
			public Jalneria2Parser Parser2 = new Jalneria2Parser();

			#region IPoolParser Members

			public void Reset()
			{
				Parser1.Reset();
				Parser2.Reset();
			}

			public byte[] ReadBuffer()
			{
				throw new NotSupportedException();
			}

			public int Write(byte[] arrData)
			{
				throw new NotSupportedException();
			}

			#endregion
		}

		protected override void OnStart()
		{
			JalneriaTcpProtocol prot = new JalneriaTcpProtocol(null);
			prot.InstallProtocol();

			base.OnStart();
		}

		protected override UdpConnection CreateUdpConnection(UdpClientWrapper wrapper)
		{
			return new JalneriaUdpConnection(wrapper);
		}

		public override void Install(LoadableType typeInfo)
		{
			ServerPort = 8500;
			Enabled = true;
			base.Install(typeInfo);
		}

		public override string ProtocolID
		{
			get
			{
				return "Jalneria";
			}
		}

		protected override Privitix.Nmea.IPoolParser CreateParser()
		{
			return new _Parsers();
		}

		protected override object GetDeviceID(byte[] arrData)
		{
			// Creates fresh parsers on each call, so nothing from earlier datagrams is buffered.
			// Returns null when neither format yields a sentence.
			_Parsers parsers = CreateParser() as _Parsers;
			parsers.Parser1.Write(arrData);
			JalneriaTcpSentence meiSen = parsers.Parser1.NextSentence() as JalneriaTcpSentence;
			if (meiSen != null)
				return meiSen.ID;

			parsers.Parser2.Write(arrData);
			Jalneria2Sentence meiSen2 = parsers.Parser2.NextSentence() as Jalneria2Sentence;
			if (meiSen2 != null)
				return meiSen2.IMEI;

			return null;
		}
	}
}
