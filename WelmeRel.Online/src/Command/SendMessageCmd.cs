/*
 * Receives a geo-coded message from a device connection, builds it in a GateMessageWriter and
 * routes it at commit. Begin either reads a validity flag from the command parameters or, for
 * non-Nmea parameters, builds the writer from the command itself. DoProcessSentence accepts at
 * most one leading FRPOS or RMC position, then FRVAL fields, each looked up in its namespace's
 * field catalogue and added as a record. Install and Upgrade also migrate stored message fields
 * and a privilege, depending on the previously installed version.
 */
using System;
using System.Collections.Generic;
using WelmeRel.Online.Message;
using Privitix.Message;
using Privitix.Message.DAO;
using Privitix.DAO;
using Privitix.Nmea;
using Privitix.Reflection;
using WelmeRel.Online.Net;
using Privitix.Geo;

namespace WelmeRel.Online.Command
{
    [Loadable(Installable = true, Description = "Receives geo coded WelmeRel Messages")]
    public class SendMessageCmd : IncomingCmd
    {
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Set in Begin from parameter 1. When it is false, position sentences are rebuilt as
        /// invalid track points.
        /// </summary>
        private bool m_bValid = true;
        /// <summary>
        /// Created by the first position or FRVAL sentence, or in Begin for non-Nmea parameters. If
        /// none of these happens it stays null, and Commit then routes nothing.
        /// </summary>
        private GateMessageWriter m_gMsg = null;

        /// <summary>
        /// Both are filled on the first FRVAL. The namespace is kept and replaced only when a later
        /// FRVAL names a different one.
        /// </summary>
        private MessageFieldReader m_fieldReader = null;
        private MessageNamespace m_namespace = null;

        /// <summary>
        /// With Nmea parameters, parameter 1 is an optional validity flag and defaults to valid.
        /// Otherwise the writer is built from the FRCMD itself as a WelmeRelDevice message.
        /// </summary>
        public override void Begin()
        {
            //NOTE: FRCMD with parameters
            if (FRCMD.ParameterType == ParameterType.Nmea)
            {               
                string strValid = FRCMD.GetParameter(1);
                m_bValid = strValid != null ? Parser.ParseNmeaBool(strValid) : true;
            }
            else
                m_gMsg = ((WelmeRelProtocol)NmeaConnection.Protocol).ReuseWriter(FRCMD, "WelmeRelDevice");
        }

        protected override void DoProcessSentence(Sentence sentence)
        {
            try
            {
                if (FRPOS.IsFRPOS(sentence))
                {
                    FRPOS frpos = new FRPOS(sentence);
                    TrackPoint tp = frpos.TrackPoint;

                    // The TrackPoint is rebuilt rather than changed, carrying over position,
                    // velocity and UTC with the validity set to false.
                    if (!m_bValid)
                        tp = new TrackPoint(tp.Position, tp.Velocity, tp.UTC, m_bValid);

                    // The position must come first. If a writer already exists, from an earlier
                    // position, an FRVAL or from Begin with non-Nmea parameters, this throws.
                    if (m_gMsg == null)
                        m_gMsg = ((WelmeRelProtocol)NmeaConnection.Protocol).ReuseWriter(tp);
                    else
                        throw new GateCmdException("FRPOS should be first, followed by FRVAL");                    
                }
                else if (RMC.IsRMC(sentence))
                {
                    RMC rmc = new RMC(sentence);
                    TrackPoint tp = rmc.TrackPoint;

                    if (!m_bValid)
                        tp = new TrackPoint(tp.Position, tp.Velocity, tp.UTC, m_bValid);

                    if (m_gMsg == null)
                        m_gMsg = ((WelmeRelProtocol)NmeaConnection.Protocol).ReuseWriter(tp);
                    else
                        throw new GateCmdException("RMC should be first, followed by FRVAL");
                }
                else if (FRVAL.IsFRVAL(sentence))
                {
                    FRVAL frval = new FRVAL(sentence);

                    // An FRVAL without a preceding position gets a writer built only from the
                    // connection's device.
                    if (m_gMsg == null)
                        m_gMsg = new GateMessageWriter(NmeaConnection.Device);

                    // A null, empty or whitespace-only namespace such as "  " falls back to the
                    // server namespace. Only that namespace marks records as internal.
                    string strNamespace = (frval.Namespace != null && frval.Namespace.Trim() != "") ? frval.Namespace : MessageNamespace.WELMEREL_SERVER_NAMESPACE;
                    bool bIsWelmeRelsInternalNamespace = strNamespace == MessageNamespace.WELMEREL_SERVER_NAMESPACE;

                    //Check if the fieldreader needs to be updated.
                    if (m_fieldReader == null)
                    {
                        m_fieldReader = MessageFieldReader.GetReader();
                        m_namespace = MessageNamespace.GetMessageNamespace(strNamespace);                        
                    }

                    // The check compares names, so fields that alternate between two namespaces
                    // reload the namespace on every switch.
                    if (m_namespace.Name != strNamespace)
                        m_namespace = MessageNamespace.GetMessageNamespace(strNamespace);


                    // A field unknown in the namespace is skipped silently. Only a known field
                    // with no data type throws.
                    MessageField? field = m_fieldReader.FindMessageField(frval.Name, m_namespace);
                    
                    if (field.HasValue)
                    {
                        if (field.Value.FieldType == null)
                            throw new GateCmdException("Variable " + frval.Name + " has an unknown data type.");                                              

                          // The FRVAL text is converted to the field's declared type before the
                          // record is built.
                          GateMessageRecord record = GateMessageRecord.NewRecord(field.Value, frval.ValueAsObject(field.Value.FieldType) , bIsWelmeRelsInternalNamespace);
                        m_gMsg.AddRecord(record);
                  
                    }                  
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and then rethrown to the caller.
                m_nlog.ErrorException(ex.GetType().ToString(), ex);
                throw;
            }
        }

        public override void Commit()
        {
            if (m_gMsg != null)
            {
                // Default fields are added only after every sentence has been processed, just
                // before routing.
                NmeaConnection.Protocol.AddDefaultMessageFields(m_gMsg);
                NmeaConnection.RouteGateMessage(m_gMsg);
                // Only messages with a track point are echoed: an FRWDT with "NMEA" is sent first,
                // then the track point as an RMC sentence.
                if (m_gMsg.TrackPoint != null)
                {
                    NmeaConnection.SendFRWDT("NMEA");
                    NmeaConnection.RouteSentence(new RMC(m_gMsg.TrackPoint).ToSentence());
                }
            }

            // On the sms transport the method returns without calling base.Commit.
            if (NmeaConnection.Transport == "sms")
                return;
            else
                base.Commit();
        }

        public override void Rollback()
        {            
        }

        public override void Upgrade(Privitix.Reflection.LoadableType typeInfo)
        {
            // Install and Upgrade run the same migration before the base call and pass on the type
            // info it returns.
            typeInfo = m_UpdateAndUpgrade(typeInfo);

            base.Upgrade(typeInfo);            
        }

        public override void Install(LoadableType typeInfo)
        {
            typeInfo = m_UpdateAndUpgrade(typeInfo);

            base.Install(typeInfo);
        }

        private static LoadableType m_UpdateAndUpgrade(LoadableType typeInfo)
        {         
            // This block has no lower bound and no catch. An OldVersion that Version cannot parse,
            // or a failure while adding templates, propagates to Install or Upgrade.
            if (new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 817))//Make sure all message fields have templates
            {
                Dictionary<int, MessageNamespace> dicMessageNamespaces = new Dictionary<int, MessageNamespace>();
                // The dictionary caches loaded namespaces by ID. A namespace that is not found is
                // not cached, so it is looked up again for its next field.
                List<MessageField> listOldMessageFields = new List<MessageField>((new MessageFieldReader()).LoadAll());
                foreach (MessageField field in listOldMessageFields)
                {
                    MessageNamespace ns = null;
                    if (!dicMessageNamespaces.TryGetValue(field.NamespaceId, out ns))
                    {
                        //NOTE: Try to get namespace, maybe it has been deleted
                        try
                        {
                            ns = new MessageNamespace();
                            ns.LoadByID(field.NamespaceId);
                            dicMessageNamespaces[field.NamespaceId] = ns;
                        }
                        catch (NotFoundException)
                        {
                            // Fields whose namespace no longer loads are skipped.
                            ns = null;
                        }
                    }
                    
                    if (ns != null)
                    {
                        MessageFieldWraperWriter mfww = new MessageFieldWraperWriter(field, ns);
                        mfww.AddTemplate();
                    }
                }
            }

            if (new Version(typeInfo.OldVersion) > new Version(0, 0, 0, 0) && new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 1372))
            {
                try
                {
                    Dictionary<int, MessageNamespace> dicMessageNamespaces = new Dictionary<int, MessageNamespace>();
                    List<MessageField> listOldMessageFields = new List<MessageField>((new MessageFieldReader()).LoadAll());
                    foreach (MessageField field in listOldMessageFields)
                    {
                        MessageNamespace ns = null;
                        if (!dicMessageNamespaces.TryGetValue(field.NamespaceId, out ns))
                        {
                            //NOTE: Try to get namespace, maybe it has been deleted
                            try
                            {
                                ns = new MessageNamespace();
                                ns.LoadByID(field.NamespaceId);
                                dicMessageNamespaces[field.NamespaceId] = ns;
                            }
                            catch (NotFoundException)
                            {
                                ns = null;
                            }
                        }

                        if (ns != null)
                        {
                            MessageFieldWraperWriter mfww = new MessageFieldWraperWriter(field, ns);
                            // Same walk over fields and namespaces as above, but it updates
                            // existing templates instead of adding them.
                            mfww.UpdateTemplate(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_nlog.ErrorException("Error updating MessageField template GUIDs for old objects", ex);
                }
            }

            if (new Version(typeInfo.OldVersion) > new Version(0, 0, 0, 0) && new Version(typeInfo.OldVersion) <= new Version(4, 0, 0, 1386))
            {
                Privitix.Directory.Security.Privilege pReadMF = new Privitix.Directory.Security.PrivilegeManager().GetPrivilege("_ReadMessageFields");

                // The rewrite of tag_privileges_obj runs only when the privilege lookup returned a
                // positive ID.
                if (pReadMF.ID > 0)
                {
                    MessageFieldWrapperWriterDAOSQL dao = MessageDAOFactory.GetDAOFactory().GetSingleMessageFieldWriterDAO();
                    dao.ExecuteNonQuery("UPDATE tag_privileges_obj SET obj_bo_type = '" + typeof(MessageFieldWraperWriter).FullName + "' WHERE privilege_id = " + pReadMF.ID);
                }              
            }

            return typeInfo;
        }

        public override string Name
        {
            get
            {
                return "_SendMessage";
            }
        }

        public override string Namespace
        {
            get
            {
                return "WelmeRel";
            }
        }
    }
}
