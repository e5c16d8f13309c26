/*
 * Protocol for script connections that forwards track points and status values through ToWelmeRel.
 * Process needs an authenticated session. On its first call it picks the message namespace: the
 * one from the first entry in the device's field dictionary, or the default when there is no
 * dictionary, no entry, or an ID of 0. MessageNamespace throws until Process has set it.
 */
using System;
using Privitix.Message;
using Privitix.Nmea;
using Privitix.Geo;
using System.Collections.Generic;
using System.IO.Compression;
using WelmeRel.Online.Net.Command;
using WelmeRel.Online.Net.DAO;

namespace WelmeRel.Online.Net.Direct
{
    public class ScriptDirectProtocol : Protocol
    {
        public ScriptDirectProtocol(NmeaConnection conn) : base(conn)
        {
        }

       
        /// <summary>
        /// Set once by the first Process call and reused for every later call.
        /// </summary>
        private MessageNamespace _namespace = null;
        public void Process(TrackPoint tp, Dictionary<string, object> dicStatus)
        {
            if (NmeaConnection.Session == null)
                throw new InvalidOperationException(
                    "Programming error! Call to Process() not allowed for non-authenticated connection");

			if (_namespace == null)
			{
				//try to get namespace from device, note that helps only if the user is known already
				MessageFieldDictionary dic = NmeaConnection.Device.DeviceMessageMapper;

				int iNsID = 0;
				if (dic != null)
				{
					//use 'first' namespace in dictionary
					foreach (MessageFieldDictionaryEntry entry in dic.FieldEntries)
					{
						// Only the first entry is read; any later entries are ignored.
						iNsID = entry.InMessageField.NamespaceId;
						break;
					}
				}
				_namespace = iNsID != 0 ? MessageNamespace.GetMessageNamespace(iNsID) : MessageNamespace.GetDefaultNamespace();
                
            }

            ToWelmeRel(tp, dicStatus);
        }
        
        public override string StringID
        {
            get { return "Script"; }
        }

        protected override MessageNamespace MessageNamespace
        {
            get 
			{
				// Reading the namespace before any Process call fails here instead of returning
				// null.
				if(_namespace == null) throw new InvalidOperationException("MessageNamespace not set! Programming error!");
				return _namespace;
			}
        }
    }
}
