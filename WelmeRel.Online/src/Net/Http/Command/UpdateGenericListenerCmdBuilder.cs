/*
 * Builds an FRCMD named _UpdateGenericHttpListener that carries three Nmea sentences: the
 * set-ports action, the new HTTP port and the new HTTPS port.
 */
using System;
using Privitix.Nmea;

namespace WelmeRel.Online.Net.Http.Command
{
	public class UpdateGenericListenerCmdBuilder : FRCMD
	{
		public UpdateGenericListenerCmdBuilder(int iHttpPort, int iHttpsPort)
			: base(null, "_UpdateGenericHttpListener", ParameterType.Nmea)
		{
			AddSentence(new FRVAL("Action", UpdateGenericListenerCmdExe.SET_PORTS_ACTION).ToSentence());
			AddSentence(new FRVAL("HttpPort", iHttpPort).ToSentence());
			AddSentence(new FRVAL("HttpsPort", iHttpsPort).ToSentence());
		}
	}
}
