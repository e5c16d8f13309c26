using System;
using System.Collections;
using System.Collections.Generic;

using Privitix.DAO;
using Privitix.Reflection;

using WelmeRel.Online.DAO;
using WelmeRel.Online.Notification.Script.DAO;
using WelmeRel.Online.Notification;
using Privitix.Directory;
using Privitix.Validation;
using WelmeRel.Online.Scripting;
using Privitix.Scripting;
using Privitix.Templating;

namespace WelmeRel.Online.Notification.Script
{
	/// <summary>
	/// Short description of ScriptNotifier.
	/// </summary>
	[Loadable(Description = "Script notifier",
		Installable = true)]
	public class ScriptNotifier : Notifier, IScriptContainer, IValidatable
	{
		
        /// <summary>
        /// The DAO comes from the shared factory, so the concrete SQL class depends on the
        /// configured database; the DAO property casts it to the common base.
        /// </summary>
        public ScriptNotifier()
        {
            SetDaoObject(GateDAOFactory.GetDAOFactory().GetScriptNotifierDAO());
        }
		
        protected virtual ScriptNotifierDAOSQL DAO
        {
            get
            {
                return (ScriptNotifierDAOSQL)DaoBaseObject;
            }
        }

		/// <summary>
		/// Returns type
		/// </summary>
		public override string NotifierTypeName
		{
            get { return "NOTIFIER_TYPE_NAME_CLIENT_SCRIPT"; }
		}

        /// <summary>
		/// Returns the ASCX control path
		/// </summary>
		public override string VirtualASCXFilePath
		{
            get { return "~/WebControls/Notifiers/ScriptNotifierControl.ascx"; }
		}

        /// <summary>
        /// Cached per instance so the privilege check runs at most once for this object.
        /// </summary>
        private bool? m_bReadOnlyUI = null;
        public override bool ReadOnlyUI
        {
            get
            {
                // Read-only unless the current session holds the script-editing privilege.
                if (!m_bReadOnlyUI.HasValue)
                    m_bReadOnlyUI = !Session.CurrentSession.CheckApplicationPrivilege("_EditScriptNotifier");;

                return m_bReadOnlyUI.Value;
            }
        }

		/// <summary>
		/// Get the script notifier id
		/// </summary>
        public int ScriptNotifierID
        {
            get
            {
                return DAO.ScriptNotifierID;
            }
        }

		/// <summary>
		/// Get/Set the execution mode(server/client)
		/// </summary>
        public ScriptExecutionModeWriter ScriptExecutionMode
        {
            get
            {
                // A new writer wraps the stored combined integer on every read, so changes made to
                // the returned object are not kept until it is assigned back.
                return new ScriptExecutionModeWriter(this.DAO.ScriptExecutionMode);
            }
            set
            {
                // Stored as the combined integer of all selected modes; zero means no mode, which
                // Validate reports as an error.
                DAO.ScriptExecutionMode = value.GetExecutionModesCombined();
            }
        }

		/// <summary>
		/// Gets/Set the time the script was updated on the server
		/// </summary>
        public DateTime ServerTimeStamp
        {
            get
            {
                return DAO.ServerTimeStamp;
            }
            set
            {
                DAO.ServerTimeStamp = value;
            }
        }

		/// <summary>
		/// Returns a list with the include files
		/// </summary>
        public List<string> IncludeFiles
        {
            get
            {
                // Returns the DAO's live cached list, so adding to it directly (as import does) is
                // persisted on the next Update.
                return DAO.IncludeFiles;
            }
        }

		/// <summary>
		/// Clear all the include files
		/// </summary>
        public void ClearIncludeFiles()
        {
            DAO.ClearIncludeFiles();
        }

		/// <summary>
		/// Removes the include file strIncludeFile
		/// Returns true if include file found and removed.
		/// </summary>
        public bool RemoveIncludeFile(string strIncludeFile)
        {
            return DAO.RemoveIncludeFile(strIncludeFile);
        }

		/// <summary>
		/// Set the include file
		/// </summary>
        public void SetIncludeFile(string strIncludeFile)
        {
            DAO.SetIncludeFile(strIncludeFile);
        }

		#region Notify
		/// <summary>
		/// Does nothing on the server; the script runs client-side from the rows listed by
		/// ScriptNotifierReader.
		/// </summary>
		public override void Notify(NotificationContext context)
		{
			// Notification handled client-side
		}

        public override void NotifyEnd(NotificationContext context)
        {
            // Notification handled client-side
        }
		#endregion

		public string Script
		{
			get
			{
				return DAO.Script;
			}
			set
			{
				DAO.Script = value;
			}
		}

		/// <summary>
		/// Identifies the script to the editor by script type plus the notifier ID.
		/// </summary>
		public KeyValuePair<Privitix.Scripting.ScriptType, int> ScriptEditorContextKey
		{
			get
			{
				return new KeyValuePair<Privitix.Scripting.ScriptType, int>(Privitix.Scripting.ScriptType.Notifier, ID);
			}
		}

		public Type OutputType
		{
			get
			{
				return typeof(void);
			}
		}

		public string FriendlyName
		{
			get 
			{
				throw new NotSupportedException();
			}
		}
		
        /// <summary>
        /// A missing script is only a warning, but a zero execution mode is an error.
        /// </summary>
        [CustomValidation("VALIDATE_SCRIPT_NOTIFIER")]
        public IEnumerable<ValidationError> Validate()
        {
            if (string.IsNullOrEmpty(Script))
                yield return new ValidationError("NO_NOTIFIER_SCRIPT_SPECIFIED", Severity.Warn);

            if (ScriptExecutionMode.GetExecutionModesCombined() == 0)
                yield return new ValidationError("NO_NOTIFIER_EXECUTION_MODE_SPECIFIED", Severity.Error);
        }

		/// <summary>
		/// Equality rests on GetHashCode alone, so two notifiers with the same script, mode and
		/// include set compare equal whatever their IDs, and a hash collision also compares equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			ScriptNotifier other = obj as ScriptNotifier;

			if (other != null)
				return other.GetHashCode().Equals(GetHashCode());

			return false;
		}

		public override int GetHashCode()
		{
			// Summing the file hashes makes the result independent of order, so the same files in
			// any order hash alike. A null Script adds nothing to the hash.
			int iIncludeFilesHashCode = 0;

			// Include all files in the hash. The order of the files doesn't matter.
			IncludeFiles.ForEach(strFile => iIncludeFilesHashCode += strFile.GetHashCode());

			return
				(Script == null ? 0 : Script.GetHashCode()) +
				ScriptExecutionMode.GetHashCode() +
				iIncludeFilesHashCode;
		}
		
		#region Templates

		public override void ExportObjectDataXML(TemplateXmlWriter writer, TemplateExportContext context)
		{
			base.ExportObjectDataXML(writer, context);
				
			// ServerTimeStamp is exported as well, so an import keeps the original update time
			// instead of taking a new one.
			writer.WriteValue("Script", Script);
			writer.WriteValue("ScriptExecutionMode", ScriptExecutionMode.GetExecutionModesCombined());
			writer.WriteValue("ServerTimeStamp", ServerTimeStamp);

			writer.WriteStartElement("IncludeFiles");
			// Each include file becomes its own IncludeFileName element inside IncludeFiles;
			// import reads them back by that path.
			foreach (var includeFile in IncludeFiles)
			{
				writer.WriteValue("IncludeFileName", includeFile);
			}
			writer.WriteEndElement();
		}

		public override void ImportObjectDataXML(TemplateXmlNode node, TemplateImportContext context)
		{
			base.ImportObjectDataXML(node, context);

			Script = node.ReadValue<string>("Script");
			// Rebuilds the writer from the exported combined integer.
			ScriptExecutionMode = new ScriptExecutionModeWriter(node.ReadValue<int>("ScriptExecutionMode"));
			ServerTimeStamp = node.ReadValue<DateTime>("ServerTimeStamp");

			foreach (TemplateXmlNode includeFileNode in node.SelectNodes("ggs:IncludeFiles/ggs:IncludeFileName"))
			{
				string fileName = includeFileNode.ReadValue<string>();
				// Empty include entries are skipped. Files already on the notifier are not cleared
				// first, so an import appends to them.
				if (!string.IsNullOrEmpty(fileName))
				{
					IncludeFiles.Add(fileName);
				}
			}
		}

		#endregion
	}
}
