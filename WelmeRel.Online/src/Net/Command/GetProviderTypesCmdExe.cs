/*
 * Handles _GetProviderTypes and answers with a stream of short sentences instead of one long
 * return. The stream is an FRRET header, a sentence of column names, a sentence of column types,
 * then one FRROW per provider type of the requested kind. Any failure is logged and rethrown as
 * GateCmdException.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Command;
using Privitix.Nmea;
using WelmeRel.Online.Net.Providers;
using NLog;
using Privitix.Reflection;

namespace WelmeRel.Online.Net.Command
{
	/// <summary>
	/// Return all provider types by a given kind
	/// </summary>
	[Loadable(Installable=true, Description="Command to get all provider types by given kind")]
	public class GetProviderTypesCmdExe : SystemCmd
	{
		private static Logger m_nlog = LogManager.GetCurrentClassLogger();

		public override void Begin()
		{

		}
		protected override void DoProcessSentence(Sentence sentence)
		{
		}
		public override void Rollback()
		{
		}
		public override void Commit()
		{
			// Enum.Parse with ignoreCase accepts the kind name in any letter case. An unknown name
			// throws and reaches the catch below.
			try
			{
				//0
				ProviderKind pKind = (ProviderKind)Enum.Parse(typeof(ProviderKind), FRCMD.GetParameter(0), true);
				
				NmeaServiceApplication sApp = NmeaServiceApplication.GetNmeaServiceApplicationSingleton();

				// The result is copied into a list so its Count is known before the header is
				// written.
				List<ProviderBag> lstProviders = new List<ProviderBag>(sApp.ProviderManager.GetProviderTypes(pKind));

				//Here is the fun part... we want to wrap it in a FRRET command, but we dont want to 
				//end up with a string long string sentence, so we need to create it manually

				//FRRET
				FRRET ret = new FRRET(null, FRCMD.Command, lstProviders.Count + 2);
				// The count given to FRRET equals the sentences that follow it: two schema
				// sentences plus one row per provider. For example, 3 providers announce 5.
				NmeaConnection.WelmeRelToProtocol(ret.ToSentence());

				//FRSCH
				string[] lstColumnNames = new string[]{"BOType", "TypeID", "SupportsIncoming", "VirtualASCXFilePath"};
				FRSCH sch = new FRSCH(lstColumnNames);
				NmeaConnection.WelmeRelToProtocol(sch.ToSentence());

				// These types line up by position with the column names above, and every row below
				// keeps the same four-field order.
				Type[] lstTypes = new Type[]{typeof(string), typeof(int), typeof(bool), typeof(string)};
				FRSCH sch_type = new FRSCH(lstTypes);
				NmeaConnection.WelmeRelToProtocol(sch_type.ToSentence());

				foreach(ProviderBag bag in lstProviders)
				{
					object[] arrRet = null;
					// SMS route bags report their own SupportsIncoming flag. Email route bags
					// always send false, and any other bag sends false with a null file path.
					if(bag is SmsRouteProviderBag)
					{
						SmsRouteProviderBag bagSms = (SmsRouteProviderBag)bag;
						arrRet = new object[] { bagSms.BoType, FRVAL.ToField(bagSms.TypeID), FRVAL.ToField(bagSms.SupportsIncoming), bagSms.VirtualASCXFilePath};
					}
					else if(bag is EmailRouteProviderBag)
					{
						EmailRouteProviderBag bagEmail = (EmailRouteProviderBag) bag;
						arrRet = new object[] { bagEmail.BoType, FRVAL.ToField(bagEmail.TypeID), FRVAL.ToField(false), bagEmail.VirtualASCXFilePath};
					}
					else
					{
						arrRet = new object[] { bag.BoType, FRVAL.ToField(bag.TypeID), FRVAL.ToField(false), null};
					}

					//FRROW
					FRROW o = new FRROW(arrRet);
					NmeaConnection.WelmeRelToProtocol(o.ToSentence());
				}
			}
			catch (Exception x)
			{
				m_nlog.ErrorException(x.GetType().ToString(), x);
				throw new GateCmdException(x.Message, x);
			}
		}

		public override string Name
		{
			get { return "_GetProviderTypes"; }
		}

		public override string Namespace
		{
			get { return "WelmeRel"; }
		}
	}
}
