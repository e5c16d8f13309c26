/*
 * Turns a parsed command or return sentence into the gate command object that will execute it. A
 * command or return without a route resolves to an incoming executor for the source connection. A
 * routed command addressed to a device resolves to an outgoing executor for the target device,
 * which the device definition may then swap for an alias command. Lookups go through the
 * GateCmdReader singleton, failures are logged and produce null instead of throwing, and each
 * command that is created gets logged by its kind.
 */
using System;
using System.Collections.Generic;
using NLog;
using Privitix.Nmea;
using WelmeRel.Online.Command.Outgoing;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Net;
using WelmeRel.Online.DAO;

namespace WelmeRel.Online.Command
{
    public class CmdFactory
    {
        /// <summary>
        /// The logger and the singleton instance are both created when the type is initialised.
        /// </summary>
        static Logger m_nlog = LogManager.GetCurrentClassLogger();

        //
        // Singleton
        //
        static CmdFactory m_cmdFactory = new CmdFactory();
        static public CmdFactory GetSingleton()
        {
            return m_cmdFactory;
        }

        /// <summary>
        /// Resolves by stored command ID. Unlike the overload below, it neither catches exceptions
        /// nor logs.
        /// </summary>
        public GateCmd CreateGateCmd(int iGateCmdID, CmdBase cmd, ROUTE route)
        {
            return GateCmdReader.GetSingleton().GetCmd(iGateCmdID, cmd, route);
        }

        public GateCmd CreateGateCmd(NmeaConnection connIncoming, CmdBase cmd, ROUTE route)
        {
            GateCmd gateCmd = null;
            try
            {
                // If cmd is neither an FRCMD nor an FRRET, both casts fail and null is returned
                // without any log entry.
                FRCMD frcmd = cmd as FRCMD;
                FRRET frret = cmd as FRRET;

                if (frcmd != null)
                {
                    if (route == null)
                    {
                        // Incoming non-routed
                        gateCmd = GateCmdReader.GetSingleton().GetIncomingCmd(
                            connIncoming, 
                            frcmd
                        );

                        if (gateCmd == null)
                        {
                            m_nlog.Error("Incoming CmdExe not found - {0}", frcmd.Command);
                        }
                    }
                    else 
                    {
                        // Incoming routed. See if there is a receiver device.
                        if (route.IsReceiverType("device"))
                        {
                            // A non-numeric ReceiverID, or a failed device load on the next lines,
                            // throws into the catch below, so the method returns null. A routed
                            // command whose receiver type is not "device" also returns null,
                            // without logging.
                            int iReceiverDeviceID = int.Parse(route.ReceiverID);

                            // Get the target device

                            Device devTarget = new Device();
                            devTarget.LoadByID(iReceiverDeviceID);

                            // Lookup command

                            gateCmd = GateCmdReader.GetSingleton().GetOutgoingCmd(
                                connIncoming, 
                                frcmd, 
                                devTarget, 
                                route
                            );

                            if (gateCmd == null)
                            {
                                m_nlog.Error("Outgoing CmdExe not found - {0}.{1} Command is not supported for this protocol.", devTarget.ProtocolID, frcmd.Command);
                            }
                            else
                            {
                                // Alias lookup of outgoing command. 
                                gateCmd = m_replaceAliasCommand(connIncoming, route, gateCmd, frcmd, devTarget);
                            }
                        }
   

                    }
                }
                else if (frret != null)
                {
                    // Routed FRRET sentences are not handled, so they always yield null.
                    if (route == null)
                    {
                        // Incoming non-routed
                        gateCmd = GateCmdReader.GetSingleton().GetIncomingRet(
                            connIncoming, 
                            frret
                        );

                        if (gateCmd == null)
                        {
                            m_nlog.Error("Incoming RetExe not found - {0}", frret.Command);
                        }
                    }
                    else
                    {
                        // Incoming routed.  NOTE: Not in use.....

                    }
                }
            }
            catch (Exception ex)
            {
                // The inputs are logged with the exception so the failing case can be traced. The
                // caller only ever sees null.
                m_nlog.ErrorException(string.Format("connSource: {0}, CmdBase: {1}, route: {2}", connIncoming, cmd, route), ex);
                gateCmd = null;
            }

            #region LOG
            if (gateCmd != null)
            {
                
                OutgoingCmd outCmd = gateCmd as OutgoingCmd;
                IncomingCmd inCmd = gateCmd as IncomingCmd;
                IncomingRet inRet = gateCmd as IncomingRet;

				// OutgoingCmd is tested first, so a command matching more than one of these types
				// is logged as outgoing.
				if (outCmd != null)
					m_nlog.Info("Outgoing CmdExe created {0}", outCmd);
                else if (inCmd != null)
					m_nlog.Info("Incoming CmdExe created {0}", inCmd);
				else if (inRet != null)
					m_nlog.Info("Incoming RetExe created {0}", inRet);
            }
            #endregion

            return gateCmd;
        }

        public GateCmd CreateGateCmd(NmeaConnection connSource, FRCMD frcmd)
        {
            // Passing a null route forces the incoming, non-routed path.
            return CreateGateCmd(connSource,frcmd,null);
        }


        // Intended to replace the target command (e.g the CmdExe) with the mapped command (alias) if the proper relations exists in the database.
        static GateCmd m_replaceAliasCommand(NmeaConnection connIncoming, ROUTE route, GateCmd gateCmd, FRCMD frcmd, Device devTarget)
        {
            // The original command is returned unchanged unless a usable alias is found.
            GateCmd gateCmdFinished = gateCmd;

            DeviceDefinition deviceDef = new DeviceDefinitionReader().GetByID(devTarget.DeviceDefinitionID);
            if (deviceDef != null)
            {
                // Hash: iCmdID -> iCmdIDSender
                IDictionary<int, int> hashAliases = deviceDef.GetCommandAliases();

                // Find the relations
                // Note if GetIncomingCmd has been overloaded in the device, we may end up with an outgoing cmd that has no equivalency as an incoming cmd. 
                if (hashAliases.ContainsKey(gateCmd.ID) && hashAliases[gateCmd.ID] != 0)
                {
                    // An alias value of 0 was skipped above. For example, if the aliases map 12 to
                    // 40 and gateCmd.ID is 12, command 40 is looked up here.
                    int iOtherCmdID = hashAliases[gateCmd.ID];
                    // Now get CmdExe for that ID which will be an outgoing one
                    OutgoingCmd otherOutgoingCmd = GateCmdReader.GetSingleton().GetByCommandID(iOtherCmdID) as OutgoingCmd;
                    // The as-cast yields null both when no command has that ID and when the
                    // command found is not outgoing. In either case the original command is kept.
                    if (otherOutgoingCmd == null)
                    {
                        m_nlog.Error("Alias command not found - {0}. {1} Command is not supported for this protocol.", iOtherCmdID, frcmd.Command);
                    }
                    else
                    {
                        // Init the new command
                        otherOutgoingCmd.Init(connIncoming, frcmd, null, route, devTarget);

                        // The alias is initialised with the same connection, sentence, route and
                        // target device before it replaces the original.
                        gateCmdFinished = otherOutgoingCmd;
                    }


                }
            }


            return gateCmdFinished;
        }
    }
}
