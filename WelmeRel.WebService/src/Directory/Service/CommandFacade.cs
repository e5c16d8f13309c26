/*
 * Serves command operations for one application: listing the commands a device or device type
 * offers, sending commands to devices, reading, resetting and aborting device command queues, and
 * maintaining command tags. Most public methods get a session through GetSession and check a
 * privilege or an authorize object before they use readers, writers or the base class's
 * SendCommand and SendCommandTrusted helpers. Command visibility follows one rule, coded in three
 * places. A command passes if its ID is in a tag the session may use under _ExecuteCommandsInTag.
 * Otherwise a non-special command needs _ExecuteCommandAll and a special one needs
 * _ExecuteSpecialCommandAll. Several list methods are iterators, so their checks run only when the
 * caller starts enumerating.
 */
using CmdReader = WelmeRel.Online.Command.GateCmdReader;
using CmdArgCollection = WelmeRel.Online.Command.CmdArgCollection;
using CmdBag = WelmeRel.Online.Command.GateCmdBag;
using CmdQueue = WelmeRel.Online.Command.CmdQueue;
using CmdQueueItem = WelmeRel.Online.Command.CmdQueueItem;
using CmdQueueItemBag = WelmeRel.Online.Command.CmdQueueItemBag;
using CmdQueueItemReader = WelmeRel.Online.Command.CmdQueueItemReader;
using CmdQueueCmdAbortCmdBuilder = Privitix.Nmea.Command.CmdQueueCmdAbortCmdBuilder;
using CmdQueueStatusCmdBuilder = Privitix.Nmea.Command.CmdQueueStatusCmdBuilder;
using CmdQueueResetCmdBuilder = Privitix.Nmea.Command.CmdQueueResetCmdBuilder;
using GenericCmd = Privitix.Nmea.Command.GenericCmd;
using NmeaSentence = Privitix.Nmea.Sentence;
using Protocol = WelmeRel.Online.Net.Protocol;
using TemplateCmdBuilder = Privitix.Nmea.Command.TemplateCmdBuilder;
using SerializationWrapper = Privitix.Serialization.SerializationWrapper;
using Session = Privitix.Directory.Session;
using WelmeRel.Directory.Service.ViewBags;

using System;
using System.Collections.Generic;
using Privitix.Functional.Linq;
using WelmeRel.Directory.Service.view.Command;
using WelmeRel.Online.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Directory.Security;
using Privitix.Nmea;
using Privitix.Directory.Security;
using Privitix.DAO;
using WelmeRel.Online.Command.Security;

namespace WelmeRel.Directory.Service
{
	/// <summary>
	/// Abstract, so a concrete subclass is needed. The session lookup and the SendCommand and
	/// SendCommandTrusted helpers used below come from the base class.
	/// </summary>
	public abstract class CommandFacade : GateFacade
	{
		/// <summary>
		/// Shared by all instances and used only to log exceptions from the status query before
		/// they are rethrown.
		/// </summary>
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
	

		// ---------------------------------------------------------------------
		// C M D Q U E U E   I T E M
		// ---------------------------------------------------------------------
		#region CMDQUEUEITEM

		public IEnumerable<CommandItem> GetQueueList(int iApplicationID, DateTime dtFrom, DateTime dtTo, bool bFilterSystemCommands, string[] arrStatuses)
		{
			// This is an iterator, so nothing below runs until the caller enumerates the result,
			// including the privilege check and status parsing. Holding any one of the three
			// command privileges is enough to list the queue; per-item visibility is narrowed
			// afterwards.
			Session session = GetSession(iApplicationID);
			bool bCanExecuteCommandAll = session.CheckApplicationPrivilege("_ExecuteCommandAll");
			bool bCanExecuteSpecialCommandAll = session.CheckApplicationPrivilege("_ExecuteSpecialCommandAll");
			bool bExecuteCommandsInTagEnabled = session.CheckApplicationPrivilege("_ExecuteCommandsInTag");
			if (!(bCanExecuteSpecialCommandAll || bCanExecuteCommandAll || bExecuteCommandsInTagEnabled))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			// Each status name is parsed case-insensitively, and a name matching no DeliveryStatus
			// member makes Enum.Parse throw ArgumentException during enumeration. A null array
			// leaves the list empty, and the empty list is still passed to the reader.
			List<Privitix.Message.DeliveryStatus> statuses = new List<Privitix.Message.DeliveryStatus>();
			if (arrStatuses != null)
			{
				foreach (string s in arrStatuses)
				{
					statuses.Add((Privitix.Message.DeliveryStatus)Enum.Parse(typeof(Privitix.Message.DeliveryStatus), s, true));
				}
			}

			// System commands are requested from the reader only for holders of the
			// special-command or tag privilege. A session with only _ExecuteCommandAll has them
			// excluded at the query.
			bool returnSystemCommands = bCanExecuteSpecialCommandAll || bExecuteCommandsInTagEnabled;
			CmdQueueItemReader ar = new CmdQueueItemReader();
			IEnumerable<CmdQueueItemBag> listWithoutSecurity = ar.GetUpdatedQueueListByApplication(iApplicationID, dtFrom, dtTo, bFilterSystemCommands, statuses, returnSystemCommands);
			// Two filters run in sequence: first by command privilege and tag membership, then by
			// user-level data access keyed on each item's ClientUserID.
			IEnumerable<CmdQueueItemBag> listWithPossibleSecurity = m_FilterVisibleCommands(iApplicationID, listWithoutSecurity, session);
			foreach (var _commandItem in session.FilterUserLevelDataAccess(listWithPossibleSecurity, _commandItem => _commandItem.ClientUserID))
			{
				yield return new CommandItem(_commandItem);
			}
		}


		public IEnumerable<CommandItem> GetQueueItems(int iApplicationID, long[] arrItemIDs)
		{

			// Unlike GetQueueList, no command privilege is checked here; the only restriction on
			// the requested IDs is the user-level filter on ClientUserID. This is also an
			// iterator, so the reader runs on enumeration.
			Session session = GetSession(iApplicationID);

			CmdQueueItemReader ar = new CmdQueueItemReader();

			IEnumerable<CmdQueueItemBag> listCommandsFromQueue = ar.GetItemByID(arrItemIDs);

			foreach (var _commandItem in session.FilterUserLevelDataAccess(listCommandsFromQueue, _commandItem => _commandItem.ClientUserID))
			{
				yield return new CommandItem(_commandItem);
			}
		}

		#endregion
		// _____________________________________________________________________

		// ---------------------------------------------------------------------
		// G A T E   C M D   B A G
		// N O T I F Y   C O M B A G
		// ---------------------------------------------------------------------
		#region GATECMDBAG

		public IEnumerable<WelmeRel.Directory.Service.view.Command.Command> GetCommandsByDeviceType(int iApplicationID, int[] arrDeviceTypeID, bool bFilterSystemCommands)
		{
			// Iterator over every command of every requested device type, each wrapped with the
			// device type it came from. A command shared by two types is yielded once per type.
			Session session = GetSession(iApplicationID);

			bool bCanExecuteCommandAll = session.CheckApplicationPrivilege("_ExecuteCommandAll");
			bool bCanExecuteSpecialCommandAll = session.CheckApplicationPrivilege("_ExecuteSpecialCommandAll");
			bool bExecuteCommandsInTagEnabled = session.CheckApplicationPrivilege("_ExecuteCommandsInTag");
			if (!(bCanExecuteSpecialCommandAll || bCanExecuteCommandAll || bExecuteCommandsInTagEnabled))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			// Collects the IDs from every tag the session may use under _ExecuteCommandsInTag. A
			// command listed in several tags appears more than once, which the Contains check
			// below tolerates.
			List<int> commandIDs = new List<int>();
			if (bExecuteCommandsInTagEnabled)
			{
				var commandTags = session.FilterAccessRestrictedObjects("_ExecuteCommandsInTag", m_getCommandTags(iApplicationID));
				foreach (var commandTag in commandTags)
				{
					for (int i = 0; i < commandTag.CommandIDs.Count; i++)
					{
						commandIDs.Add(commandTag.CommandIDs[i]);
					}
				}
			}

			CmdReader commandReader = new CmdReader();
			
			foreach (int iDeviceType in arrDeviceTypeID)
			{
				foreach (GateCmd command in commandReader.GetByDeviceDefinition(iDeviceType, true))
				{
					// The system-command filter comes before every grant. With
					// bFilterSystemCommands true, a command named "_Foo" is skipped even when its
					// ID is in an allowed tag.
					if (bFilterSystemCommands && command.Name.StartsWith("_"))
						continue;
					// Tag membership grants access regardless of Special. Example: command ID 7
					// with Special true is yielded to a session holding only _ExecuteCommandsInTag
					// if some allowed tag lists 7. Without such a tag it needs
					// _ExecuteSpecialCommandAll.
					if (commandIDs.Contains(command.ID))
					{
						yield return new WelmeRel.Directory.Service.view.Command.Command(command, iDeviceType);
					}
					else if (!command.Special && bCanExecuteCommandAll)
					{
						yield return new WelmeRel.Directory.Service.view.Command.Command(command, iDeviceType);
					}
					else if (command.Special && bCanExecuteSpecialCommandAll)
					{
						yield return new WelmeRel.Directory.Service.view.Command.Command(command, iDeviceType);
					}
				}
			}
		}

		public CommandItem Send(int iApplicationID, int iDeviceID, string strCommandName)
		{
			// Not an iterator, so authorization and sending both happen at call time.
			Session session = GetSession(iApplicationID);

			// ExecuteAuthorize decides on the device and command name pair. A refusal throws
			// before the device is loaded or anything is sent.
			ExecuteAuthorize opAuthorize = new ExecuteAuthorize(iDeviceID, strCommandName);

			if (!opAuthorize.Authorize(session))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			// The device is loaded only for its DeviceOwnerID, which is used to look up the queue
			// item after sending.
			Device d = new Device();
			d.LoadByID(iDeviceID);
			// Routes to the device by its ID as text, under the session's ApplicationID rather
			// than the iApplicationID argument.
			ROUTE deviceRoute = new ROUTE("device", iDeviceID.ToString(), null, session.ApplicationID);

			TemplateCmdBuilder cmdBuilder = new TemplateCmdBuilder(strCommandName, deviceRoute);
			GenericCmd cmd = SendCommandTrusted(cmdBuilder);

			// The result is the latest queue item for the device owner and command name, fetched
			// after SendCommandTrusted returns, rather than anything taken from cmd.
			CommandItem commandItem = new CommandItem(new CmdQueueItemReader().GetLatestItem(d.DeviceOwnerID, strCommandName, "%"));

			return commandItem;
		}

		public IEnumerable<CommandDeviceBag> GetCommandsPerDeviceByUser(int iApplicationID, int iUserId)
		{
			// Builds the whole list eagerly, one entry per device of the user, each with its
			// permitted commands and its outgoing queue status.
			List<CommandDeviceBag> commandsPerDevice = new List<CommandDeviceBag>();
			// Only the first record returned for iUserId is used; when none comes back, the method
			// returns an empty list.
			var userRecords = new GateUserReader().GetFullUsersByIDs(new[] { iUserId }, 0, 1).ToList();
			if (userRecords.Any())
			{
				foreach (var userinfo in userRecords.First().Devices)
				{
					// Commands holds a lazy iterator that is not enumerated here, so its
					// authorization runs only when the bag is read. Status is computed now and can
					// throw from AssertUserLevelAccess or from the status command.
					commandsPerDevice.Add(new CommandDeviceBag
					{
						ID = userinfo.ID,
						Name = userinfo.Name,
						Commands = GetCommandsByDevice(iApplicationID, userinfo.ID),
						Status = this.GetDeviceCommandStatus(iApplicationID, userinfo.ID, true)
					});
				}
			}
			return commandsPerDevice;
		}

		public IEnumerable<CmdBag> GetCommandsByDevice(int iApplicationID, int iDevice)
		{
			// This is an iterator, so the privileges and ListCommandsAuthorize are evaluated on
			// first enumeration.
			Session session = GetSession(iApplicationID);

			bool bCanExecuteCommandAll = session.CheckApplicationPrivilege("_ExecuteCommandAll");
			bool bCanExecuteSpecialCommandAll = session.CheckApplicationPrivilege("_ExecuteSpecialCommandAll");
			bool bExecuteCommandsInTagEnabled = session.CheckApplicationPrivilege("_ExecuteCommandsInTag");

			ListCommandsAuthorize opAuthorize = new ListCommandsAuthorize(iDevice);

			// ListCommandsAuthorize also supplies ExcludeSpecial, which the reader uses to leave
			// special commands out at the query.
			if (!opAuthorize.Authorize(GetSession(iApplicationID)))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			List<int> commandIDs = new List<int>();
			if (bExecuteCommandsInTagEnabled)
			{
				var commandTags = session.FilterAccessRestrictedObjects("_ExecuteCommandsInTag", m_getCommandTags(iApplicationID));
				foreach (var commandTag in commandTags)
				{
					for (int i = 0; i < commandTag.CommandIDs.Count; i++)
					{
						commandIDs.Add(commandTag.CommandIDs[i]);
					}
				}
			}

			// Command texts are localized through the "Commands" language module of
			// Session.CurrentSession, not of the session fetched above.
			GateCmdBagReader br = new GateCmdBagReader();
			br.LangModule = Session.CurrentSession.Locale.Lang["Commands"];
			foreach (GateCmdBag command in br.GetByDevice(iDevice, opAuthorize.ExcludeSpecial))
			{
				// Names starting with "_" are always skipped here, with no flag to keep them,
				// unlike in GetCommandsByDeviceType.
				if (command.Name.StartsWith("_"))
					continue;
				// Grants are checked in the same order as in GetCommandsByDeviceType: tag
				// membership first, then the non-special and special privileges.
				if (commandIDs.Contains(command.ID))
				{
					yield return command;
				}
				else if (!command.Special && bCanExecuteCommandAll)
				{
					yield return command;
				}
				else if (command.Special && bCanExecuteSpecialCommandAll)
				{
					yield return command;
				}
			}
		}

		public string ExecuteOutgoingCommand(int iApplicationID, int iDeviceID, string strCommandName)
		{

			// Sends the named template to one device and reports "OK". Failures surface as
			// exceptions, never as a different return string.
			Session session = GetSession(iApplicationID);

			ExecuteAuthorize opAuthorize = new ExecuteAuthorize(iDeviceID, strCommandName);

			if (!opAuthorize.Authorize(session))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			ROUTE deviceRoute = new ROUTE("device", iDeviceID.ToString(), null, session.ApplicationID);
			TemplateCmdBuilder cmdBuilder = new TemplateCmdBuilder(strCommandName, deviceRoute);
			GenericCmd cmd = SendCommandTrusted(cmdBuilder);
			return "OK";
		}

		public string ExecuteOutgoingCommandWithArgs(int iApplicationID, int iDeviceID, string strCommand)
		{
			Session session = GetSession(iApplicationID);

			// Here ExecuteAuthorize receives the whole command text, arguments included.
			ExecuteAuthorize opAuthorize = new ExecuteAuthorize(iDeviceID, strCommand);

			if (!opAuthorize.Authorize(session))
			{
				throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
			}

			ROUTE deviceRoute = new ROUTE("device", iDeviceID.ToString(), null, session.ApplicationID);

			// ParseCommand takes the name and arguments out of strCommand instead of using it as a
			// bare template name.
			TemplateCmdBuilder cmdBuilder = TemplateCmdBuilder.ParseCommand(strCommand, deviceRoute);

			GenericCmd cmd = SendCommandTrusted(cmdBuilder);

			return "OK";
		}

		public void RouteOutgoingCommandToUser(int iApplicationID, int iUserID, string strCommand, string strArguments)
		{
			var session = GetSession(iApplicationID);

			// Only the user's devices that DeviceReader matches to the command are targeted. With
			// none, nothing is sent and no error is raised.
			var devices = new DeviceReader().GetByOwnerIDAndCommand(iUserID, strCommand).ToList();
			devices.ForEach(device =>
			{
				// Authorization is checked per device inside the loop. A refusal on a later device
				// therefore throws after earlier devices have already been sent the command.
				var opAuthorize = new ExecuteAuthorize(device.ID, strCommand);
				if (!opAuthorize.Authorize(session))
				{
					throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
				}

				// Example: strCommand "SetRate" and strArguments "10,20" give "SetRate(10,20)",
				// which is parsed the same way as in ExecuteOutgoingCommandWithArgs. Null
				// arguments give "SetRate()".
				var commandWithArgs = strCommand + "(" + strArguments + ")";
				ROUTE deviceRoute = new ROUTE("device", device.ID.ToString(), null, session.ApplicationID);
				TemplateCmdBuilder cmdBuilder = TemplateCmdBuilder.ParseCommand(commandWithArgs, deviceRoute);
				SendCommandTrusted(cmdBuilder);
			});
		}		
		#endregion
		// _____________________________________________________________________
		public IEnumerable<CmdBag> GetAllCommands(int iApplicationID)
		{
			// Returns the reader's full command list with no privilege or tag filtering; the
			// session is fetched but not otherwise used.
			Session session = GetSession(iApplicationID);
			GateCmdBagReader reader = new GateCmdBagReader();
			return reader.GetAllCommands();
		}

		// ---------------------------------------------------------------------
		// CMD   Q U E U E   S T A T U S
		// ---------------------------------------------------------------------
		#region CMDQUEUESTATUS

		public CommandQueueStatusBag GetDeviceCommandStatus(int iApplicationID, int iDeviceID, bool bOutgoing)
		{
			// Access is asserted against the device owner before a queue status command is sent.
			// The status bag is then built from the command that SendCommand returns.
			Session session = GetSession(iApplicationID);
			Device d = new Device();
			d.LoadByID(iDeviceID);
			session.AssertUserLevelAccess(d.DeviceOwnerID);
			CommandQueueStatusBag status = default(CommandQueueStatusBag);
		    try

		    {
                CmdQueueStatusCmdBuilder cmdBuilder = new CmdQueueStatusCmdBuilder("device", iDeviceID, bOutgoing);
		        GenericCmd cmd = SendCommand(cmdBuilder);
                status = new CommandQueueStatusBag (cmd);
		    }
			catch (Exception e)
			{
                // Logs the exception type name together with the exception, then rethrows, so the
                // caller still sees the failure.
                m_nlog.ErrorException(e.GetType().ToString(), e);
                throw e;
            }
			return status;
		}

		public CommandQueueStatusBag GetDeviceCommandStatusClient(int iApplicationID, int iDeviceID, bool bOutgoing)
		{
			Session session = GetSession(iApplicationID);
			Device d = new Device();
			d.LoadByID(iDeviceID);
			CommandQueueStatusBag status = default(CommandQueueStatusBag);

			session.AssertUserLevelAccess(d.DeviceOwnerID);

		    try

		    {

                // Reads the latest item straight from the device's queue instead of sending a
                // status command. A missing item, or one that is not a CmdQueueItem, makes the
                // as-cast give null. The property reads then throw NullReferenceException, and the
                // catch below leaves status at its default value.
                CmdQueue queue = CmdQueue.GetQueue(iDeviceID);

                var item = queue.GetLatestItem(iDeviceID) as CmdQueueItem;

                status = new CommandQueueStatusBag (
                    item.GateCommandName,
                    item.StepDesc,
                    item.CustomState,
                    item.ErrorDesc,
                    item.StepMax,
                    item.StepCurrent,
                    item.TimestampLastTry,
                    item.CustomState
                );
            }
		    catch (NullReferenceException)
		    {
                  //no sent commands. ignore this
		    }
		    catch (Exception ex)
		    {
		        throw ex;
		    }
            
			return status;
		}

		public void ResetCommandQueue(int iApplicationID, int iDeviceID, bool bOutgoing)
		{
			// Authorize
			ResetCommandQueueAuthorize opAuthorize = new ResetCommandQueueAuthorize(iDeviceID);

		    // Reset and abort share ResetCommandQueueAuthorize, which is checked against the
		    // device before any command is built.
		    if (!opAuthorize.Authorize(GetSession(iApplicationID)))
		    {
		        throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
		    }

		    // The reset goes through SendCommand and its returned command is not inspected;
		    // success means no exception was thrown.
		    CmdQueueResetCmdBuilder cmdBuilder = new CmdQueueResetCmdBuilder("device", iDeviceID, bOutgoing);

		    GenericCmd cmd = SendCommand(cmdBuilder);
		}

		public void ResetCommandQueueEx(int iApplicationID, int iDeviceID, bool bOutgoing, string strQueue)
		{
			// Authorize
			ResetCommandQueueAuthorize opAuthorize = new ResetCommandQueueAuthorize (iDeviceID);

		    if (!opAuthorize.Authorize (GetSession (iApplicationID))) {
                throw new Privitix.Directory.Security.AuthorizationException ("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

		    // Works like ResetCommandQueue, with an extra queue name passed to the builder.
		    CmdQueueResetCmdBuilder cmdBuilder = new CmdQueueResetCmdBuilder ("device", iDeviceID, bOutgoing, strQueue);

		    GenericCmd cmd = SendCommand (cmdBuilder);
		}

		public void AbortCommand(int iApplicationID, int iDeviceID, int iQueueItemID)
		{
			//Authorize
            ResetCommandQueueAuthorize opAuthorize = new ResetCommandQueueAuthorize(iDeviceID);

            if (!opAuthorize.Authorize(GetSession(iApplicationID)))
            {
                throw new Privitix.Directory.Security.AuthorizationException("You have insufficient rights to perform this operation", Privitix.Directory.Security.AuthorizationException.PredefinedLangKeys.EX_AUTHORIZATION_INSUFFICIENT_RIGHTS);
            }

			// Targets one queue item of the device by its ID, while authorization was checked on
			// the device, not on the item.
			CmdQueueCmdAbortCmdBuilder cmdBuilder = new CmdQueueCmdAbortCmdBuilder(iDeviceID, iQueueItemID);

            GenericCmd cmd = SendCommand(cmdBuilder);
		}

        #endregion
		// _____________________________________________________________________

		// ---------------------------------------------------------------------
		// U T I L S
		// ---------------------------------------------------------------------
		#region UTILS

		public SerializationWrapper GetCommandArgs(int iApplicationID, int iCmdQueueItemID)
		{
			Privitix.Directory.Session session = GetSession(iApplicationID);

			// Requires _SiteAdminUILogin, a different privilege from the command privileges used
			// elsewhere in this class.
			session.AssertApplicationPrivileges("_SiteAdminUILogin");

			List<string> l = new List<string>();

			CmdArgCollection args = new CmdArgCollection();

			// Null sentences among the stored arguments are skipped. The rest are kept in order,
			// as their string form, and wrapped under the name "commandArgs".
			foreach (NmeaSentence cmd in args.LoadByCmdQueueItemID(iCmdQueueItemID))
			{
				if (cmd != null)
					l.Add(cmd.ToString());
			}

			return new SerializationWrapper(l, "commandArgs");
		}

		public SerializationWrapper GetTransportsByProtocol(int iApplicationID, string strProtocolID)
		{
			// The returned session is discarded; the call makes the request pass through
			// GetSession before the transports are listed.
			GetSession(iApplicationID);
			
			return new SerializationWrapper(Protocol.SupportedTransports(strProtocolID), "transports");
		}
		#endregion

		#region CommandTags

		/// <summary>
		/// Entrypoint to retrieve all command tags of the application. Only a valid session is required.
		/// </summary>
		/// <param name="iApplicationID">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <returns>
		/// The command tags of the application
		/// </returns>
		public IEnumerable<Privitix.Directory.CommandTag> GetCommandTags(int iApplicationID)
		{
			Privitix.Directory.Session session = GetSession(iApplicationID);
			return m_getCommandTags(iApplicationID);
		}
		
		/// <summary>
		/// Used by the public tag entry point and the three visibility filters. It reads the tags
		/// for iAppID without any session check of its own.
		/// </summary>
		private IEnumerable<Privitix.Directory.CommandTag> m_getCommandTags(int iAppID)
		{
			Privitix.Directory.CommandTagReader reader = new Privitix.Directory.CommandTagReader();
			return reader.GetByApplication(iAppID);
		}

		public void SaveCommandTag(int iApplicationID, WelmeRel.Directory.Service.ViewBags.CommandTagBag commandTagBag)
		{
			Privitix.Directory.Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditCommandTags");
			
			Privitix.Directory.CommandTagWriter writer = new Privitix.Directory.CommandTagWriter();
			using (AutoTransaction trans = new AutoTransaction())
			{
				// LoadByID runs even for a new tag. With ID 0, the existence and application
				// checks are skipped and the fields below are written onto the freshly loaded
				// writer.
				writer.LoadByID(commandTagBag.ID);
				// For an existing ID, the tag must be found and pass the session's application
				// check before any field is overwritten.
				if (commandTagBag.ID > 0)
				{
					this.m_AssertItemFound(writer);
					session.AssertApplicationID(writer);
				}
				writer.Name = commandTagBag.Name;
				// ApplicationID always comes from the argument; the bag has no say in it.
				writer.ApplicationID = iApplicationID;
				writer.Description = commandTagBag.Description;
				// Clear followed by AddRange replaces the tag's command list outright. An empty
				// CommandIDs in the bag leaves the tag with no commands.
				writer.CommandIDs.Clear();
				writer.CommandIDs.AddRange(commandTagBag.CommandIDs);
				writer.Update();
				trans.Commit();
			}
			// Reached only after the transaction block finishes without throwing, so a failed save
			// never gets here.
			Privitix.Directory.AuthenticationManager.Clear();
		}
		
		public void RemoveCommandTag(int iApplicationID, int iCommandTagID)
		{
			Privitix.Directory.Session session = GetSession(iApplicationID);
			session.AssertApplicationPrivileges("_EditCommandTags");

			Privitix.Directory.CommandTagWriter writer = new Privitix.Directory.CommandTagWriter();
			using (AutoTransaction trans = new AutoTransaction())
			{
				// Load item
				writer.LoadByID(iCommandTagID);
				// Unlike in SaveCommandTag, ID 0 is not treated as new: a tag that fails to load
				// throws before Remove.
				this.m_AssertItemFound(writer);
				session.AssertApplicationID(writer);

				// Remove item
				writer.Remove();
				// Update follows Remove inside the transaction and Commit comes last. An exception
				// before Commit leaves the using block without committing.
				writer.Update();

				trans.Commit();
			}
		}
		
		private void m_AssertItemFound(Privitix.DAO.BOItem writer)
		{
			// A loaded item whose ID is still 0 is taken as not found.
			if(writer.ID == 0)
			{
				// Item not found exception is raised using standard language.
				throw new Privitix.Directory.DirectoryException("Item not found");
			}	
		}

		#endregion

		

        #region Filters

		/// <summary>
		/// Iterator that applies the visibility rule to queue items. Special items need
		/// _ExecuteSpecialCommandAll or tag membership; others need _ExecuteCommandAll or tag
		/// membership. Example: a non-special item with CommandID 12 is dropped for a session
		/// holding only _ExecuteSpecialCommandAll, unless an allowed tag lists 12.
		/// </summary>
		private IEnumerable<CmdQueueItemBag> m_FilterVisibleCommands (int iApplicationID, IEnumerable<CmdQueueItemBag> commandItems, Session session)
		{
            bool bCanExecuteCommandAll = session.CheckApplicationPrivilege("_ExecuteCommandAll");
		    bool bCanExecuteSpecialCommandAll = session.CheckApplicationPrivilege("_ExecuteSpecialCommandAll");
			bool bExecuteCommandsInTagEnabled = session.CheckApplicationPrivilege("_ExecuteCommandsInTag");

			// Tag IDs are gathered once per enumeration, before the first item is checked.
			List<int> commandIDs = new List<int>();
			if (bExecuteCommandsInTagEnabled)
			{
				var commandTags = session.FilterAccessRestrictedObjects("_ExecuteCommandsInTag", m_getCommandTags(iApplicationID));
				foreach (var commandTag in commandTags)
				{
					for (int i = 0; i < commandTag.CommandIDs.Count; i++)
					{
						commandIDs.Add(commandTag.CommandIDs[i]);
					}
				}
			}

			foreach (var commandItem in commandItems)
			{
				if (commandItem.Special)
				{
					if (bCanExecuteSpecialCommandAll || commandIDs.Contains(commandItem.CommandID))
					{
						yield return commandItem;
					}
				}
				else
				{
					if (bCanExecuteCommandAll || commandIDs.Contains(commandItem.CommandID))
					{
						yield return commandItem;
					}
				}

			}

		}

        #endregion
	}
}
