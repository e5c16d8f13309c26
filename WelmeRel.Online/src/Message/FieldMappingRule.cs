using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Privitix.Message;
using Privitix.Reflection;
using Privitix.Serialization;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Message.DAO;
using WelmeRel.Online.Net;

namespace WelmeRel.Online.Message
{
	/// <summary>
	/// Maps custom fields to WelmeRel fields
	/// </summary>
	[Loadable(Installable=true, Description="Maps custom fields to WelmeRel fields")]
	public class FieldMappingRule : RecorderRule
	{
		private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();
		public FieldMappingRule()
		{
		}

		/// <summary>
		/// Takes the specified GateMessage, and maps any fields to Message fields, then appends them to the GateMessage message.
		/// </summary>
		/// <param name="gateMessage">Object to be processed.</param>
		/// <param name="device">The device that sent the message, derived from GateMessage.DeviceBinaryID.</param>
		public override void ProcessMessage(GateMessageWriter gateMessage, Device device)
		{
			// With no message or no device there is nothing to map, so the rule returns quietly.
			if (Equals(gateMessage, null) || Equals(device, null)) return;

			// A dictionary ID of 0 is treated below as the default mapper, in which case no
			// mapping or fill-in from current records takes place.
			MessageFieldDictionary dictionary = device.DeviceMessageMapper;

			GateMessageRecordCollection newRecords = new GateMessageRecordCollection();
			bool IgnoreScript = false;

			// We are handling speed as a special case.
			// If speed was sent with the message in the default namespace, no speed record is derived from the mappers.
			MessageField? speedField = MessageFieldReader.GetReader().FindMessageField("Speed", MessageNamespace.GetDefaultNamespace());

			// Examine Message FieldRecords in GateMessage
			foreach (GateMessageRecord record in gateMessage.Records)
			{
				// Records already in the default namespace are kept as they are and only flagged
				// for saving.
				if (record.Field.NamespaceId == MessageNamespace.GetDefaultNamespace().ID)
				{
					// Save GateServer format fields to DB (Gate since this will be the original value)
					// Most likely already saved
					record.SaveFlag = true;

					// See if matching pair not already handled from speed field override
					if (speedField.HasValue && speedField.Value.ID == record.Field.ID)
					{
						// A speed value sent directly by the device wins, so no speed record is
						// derived later.
						IgnoreScript = true;
					}
				}
				else if (dictionary.ID != 0) // Not default
				{
					// Map the record, sometimes creating new record(s)

					foreach (GateMessageRecord recordOut in m_MapRecord(record, dictionary))
					{
						if (recordOut.SaveChangesOnly)
						{
							MessageField? foundField = MessageFieldReader.GetReader().FindMessageField(recordOut.Field.ID);
						}

						recordOut.SaveFlag = true;
						recordOut.FromMessage = true;

						newRecords.Add(recordOut);
					}
				}
			}

			// History points skip the fill-in from current values, since those values belong to
			// the present and not to the past point.
			if (!device.IsDeviceHistory(gateMessage.TrackPoint)) // no wants about mapping fields in the history points
			{
				// Add current saved fields
				CurrentMessageRecords currentRecords = NmeaConnection.CurrentRecords;

				// Loop over all entries since the user might want to use the same field in diffrent ways.
				if (dictionary.ID != 0)
				{
					// Every entry is examined, because one input field may feed several output
					// fields.
					foreach (MessageFieldDictionaryEntry DictionaryEntry in dictionary.FieldEntries)
					{
						// Only add records that are missing from the user message
						GateMessageRecord existingRecord = gateMessage.GetRecord(DictionaryEntry.InMessageField.ID);
						// Only fields missing from the message are filled in, and speed is left to
						// the piggyback step below.
						if (existingRecord == null && DictionaryEntry.Enabled &&
						    string.Compare(DictionaryEntry.OutMessageField.Name, "Speed",
						                   StringComparison.InvariantCultureIgnoreCase) != 0)
						{
							GateMessageRecord currentValueRecord = currentRecords.FindRecord(DictionaryEntry.OutMessageField.ID);
							if (currentValueRecord != null)
							{
								GateMessageRecord savedRecord = null;

								// Save-changes-only outputs repeat the last known value, so the
								// change check downstream can compare against it.
								if (DictionaryEntry.SaveChangesOnly)
								{
									if (
										MessageFieldReader.GetReader().FindMessageField(DictionaryEntry.OutMessageField.ID) ==
										null)
									{
										// We need the field first, but just in a decent moment
										continue;
									}
									// The output field must be known to the reader; otherwise the
									// entry is skipped for this message.
									savedRecord = GateMessageRecord.NewRecord(DictionaryEntry.OutMessageField, currentValueRecord.RecordData.Data,
									                                          DictionaryEntry.SaveChangesOnly);
									savedRecord.SaveFlag = true;
									savedRecord.FromMessage = false;
								}
								else
								{
									// For a boolean input whose last value was true, the mapper is
									// run with false, so an absent flag is recorded as cleared.
									if (DictionaryEntry.InMessageField.FieldType == typeof (bool) && currentValueRecord.RecordData.Data is bool && ((bool) (currentValueRecord.RecordData.Data)))
									{
										savedRecord = GateMessageRecord.NewRecord(DictionaryEntry.OutMessageField,
											DictionaryEntry.Calculate(false), true);
										// Script Engine add data regargless of change, true overrides that one
										savedRecord.SaveFlag = true;
									}
								}

								if (savedRecord != null)
								{
									newRecords.Add(savedRecord);
								}
							}
						}
					}
				}
			}

			// Add Speed piggyback if needed
			if (IgnoreScript == false && speedField.HasValue)
			{
				// Find the Output field
				bool piggyback = true;
				MessageFieldDictionaryEntry? speedMappingEntry = null;
				foreach (MessageFieldDictionaryEntry entry in dictionary.FieldEntries)
				{
					// The mapper feeding the standard speed field is sought; a source field not
					// named Speed means speed is derived rather than piggybacked.
					if (entry.Enabled && speedField.Value.ID == entry.OutMessageField.ID)
					{
						speedMappingEntry = entry;
						if (String.Compare(entry.InMessageField.Name, "Speed", StringComparison.InvariantCultureIgnoreCase) != 0)
						{
							piggyback = false;
							break;
						}
					}
				}

				// Did we found a mapper to output speed format?
				if (speedMappingEntry.HasValue && dictionary.ID != 0)
				{
					// Find the speed value from the user message
					MessageNamespace defaultNS = MessageNamespace.GetDefaultNamespace();
					// Only non-default fields are searched, so a default-namespace record is never
					// remapped here.
					GateMessageRecord fromMessageRecord = gateMessage.Records.Find(rec => rec.Field.NamespaceId != defaultNS.ID &&
					                                                                rec.Field.ID ==
					                                                                speedMappingEntry.Value.InMessageField.ID);
					if (fromMessageRecord != null && fromMessageRecord.RecordData != null)
					{
						// The speed field was in the user message.
						object value = speedMappingEntry.Value.Calculate(fromMessageRecord.RecordData.Data);

						if (value != null)
						{
							GateMessageRecord savedRecord = GateMessageRecord.NewRecord(speedField.Value, value, true);
							// A piggybacked speed rides along unsaved; a derived speed is saved
							// because the user mapped it explicitly.
							savedRecord.SaveFlag = !piggyback; // This saving is only if the user want speed saved
							savedRecord.Piggybacking = piggyback;
							newRecords.Add(savedRecord);
						}
					}
					else if (device.IsDeviceHistory(gateMessage.TrackPoint) == false)
					{
						object value = null;

						// Absolut speed in
						if (piggyback)
						{
							// Use the speed from the trackpoint
							GateUser user = device.DeviceOwner;
							// Ground speed from the user's last valid track point is passed
							// through the speed mapper.
							if (user.TrackPoint != null && user.TrackPoint.Valid && user.TrackPoint.Velocity != null)
								value = speedMappingEntry.Value.Calculate(user.TrackPoint.Velocity.GroundSpeed);
						}
						else // False value, e.g. derive from other record
						{
							// Use the current speed value
							CurrentMessageRecords currentRecords = NmeaConnection.CurrentRecords;
							GateMessageRecord currentSpeedRecord = currentRecords.FindRecord(speedField.Value.ID);
							if (currentSpeedRecord != null)
							{
								// The last stored speed is repeated unconverted, since it is
								// already in output units.
								value = currentSpeedRecord.RecordData.Data;
							}
						}

						// Could be NULL if GroundSpeed is not set, or not set before
						if (value != null)
						{
							GateMessageRecord savedRecord = GateMessageRecord.NewRecord(speedField.Value, value, true);
							savedRecord.SaveFlag = false;
							savedRecord.Piggybacking = true; // Derivated from trackpoint
							newRecords.Add(savedRecord);
						}
					}
				}
			}

			// Run device scripts
			if (dictionary.Scripts.Count > 0)
			{
				// Create a list of all messages to the script
				List<GateMessageRecord> allRecords = new List<GateMessageRecord>();
				// Scripts see the original records followed by the newly mapped ones, so they can
				// read derived values.
				allRecords.AddRange(gateMessage.Records);
				allRecords.AddRange(newRecords);

				foreach (GateMessageRecord inMsgRecord in RunDeviceMapperScripts(gateMessage, dictionary.Scripts, allRecords))
				{
					// Script output replaces any new record for the same field rather than adding
					// a duplicate.
					newRecords.AddOrUpdate(inMsgRecord);
				}
			}

			foreach (GateMessageRecord record in newRecords)
			{
				// Records are attached only after scripts run, so scripts never see a half-built
				// message.
				gateMessage.AddRecord(record);
			}
		}


		/// <summary>
		/// Run custom mapping scripts.
		/// </summary>
		/// <param name="gateMessage">Gate message in.</param>
		/// <param name="scripts">Collection of field scripts.</param>
		/// <param name="allRecords">All records.</param>
		/// <returns></returns>
		public IEnumerable<GateMessageRecord> RunDeviceMapperScripts(GateMessageWriter gateMessage,
			IList<MessageFieldDictionaryScript> scripts,
			List<GateMessageRecord> allRecords)
		{
			FieldScriptEvaluator scriptEvaluator = new FieldScriptEvaluator();
			scriptEvaluator.SetScriptLogger(new WelmeRel.Online.Scripting.TerminalScriptLogger(this.NmeaConnection.TriggerConnectionInfo, "Script: "));
			// Results are yielded lazily, so scripts run only while the caller enumerates.
			foreach (var item in scriptEvaluator.Run(allRecords, scripts, gateMessage.TrackPoint, gateMessage.UserID))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Maps a record to a GateServer definitiion, may result in additional records.
		/// </summary>
		/// <param name="InMsgRecord">GateMessageRecord object.</param>
		/// <param name="dictionary">Message Field Dictionary object.</param>
		/// <returns></returns>
		private static IEnumerable<GateMessageRecord> m_MapRecord(GateMessageRecord InMsgRecord,
		                                                          MessageFieldDictionary dictionary)
		{
			List<MessageFieldDictionaryEntry> entries = dictionary.ContainsKeyField(InMsgRecord.Field);

			foreach (MessageFieldDictionaryEntry entry in entries)
			{
				// Speed is not mapped in the normal way, it is taken care of at the end of ProcessMessage.
				if (!(entry.Enabled && string.Compare(entry.OutMessageField.Name, "Speed", StringComparison.InvariantCultureIgnoreCase) != 0))
				{
					continue;
				}

				object value = entry.Calculate(InMsgRecord.RecordData.Data);
				// A mapper that returns null produces no record.
				if (value == null) continue;

				bool saveChangesOnly = entry.SaveChangesOnly;
				// Odometer is always written, even when marked to save changes only; the match is
				// case-sensitive.
				if (saveChangesOnly == true && entry.OutMessageField.Name == "Odometer")
				{
					// If there is no change, we don't need to write a new odometer
					saveChangesOnly = false;
				}

				yield return GateMessageRecord.NewRecord(entry.OutMessageField, value, saveChangesOnly);
			}
		}

		/// <summary>
		/// Install a new rule in the database(called by the CallaVex Server install webwizard).
		/// </summary>
		/// <param name="typeInfo">Loadable type object.</param>
		public override void Install(LoadableType typeInfo)
		{
			this.Enabled = true;
			// Execution order 100 places this rule relative to the other recorder rules in its
			// chain.
			this.ExecutionOrder = 100;
			this.Name = "Field mapping rule";
			this.Description = "Translate device field name to generic WelmeRel Server ones";
			this.Chain = new RecorderRuleChain();
			this.Update();
		}
	}
}
