using System;

using Privitix.Directory;
using Privitix.Serialization;

namespace WelmeRel.Online.Directory
{
	#region CommandViewObject

	/// <summary>
	/// Contains a View for the Command.
	/// </summary>
	[Serializable, System.Xml.Serialization.XmlType( "Command" ), Serialize( "Command" )]
	public class CommandViewObject
	{
		/// <summary>
		/// Creates a new CommandViewObject
		/// </summary>
		public CommandViewObject () 
		{

		}

		/// <summary>
		/// Creates a new CommandViewObject, and assigns all the values
		/// in the same constructor. Mainly for backwards compatibiltiy but can 
		/// be used by users.
		/// </summary>
		/// <param name="strAssembly">Assembly of the Command e.g. CallaVex</param>
		/// <param name="strType">Type of the Command e.g. CallaVex.Directory.SendSMSCommand</param>
		/// <param name="bEnabled">Enabled -> If the command is enabled in the Edit Command section for the Plugin Command</param>
		/// <param name="strName">Name</param>
		/// <param name="strDescription">Description</param>
		/// <param name="bSpecial">.</param>
		/// <param name="strProtocol">Protocol</param>
		/// <param name="strAliasCommand">Alias</param>
		/// <param name="arrSteps">Steps</param>
		public CommandViewObject(
			String strAssembly,
			String strType,
			bool bEnabled, 
			// Name
			String strName, 
			// Description
			String strDescription,
			// Special
			Boolean bSpecial,
			// Protocol
			String strProtocol,
			// Alias
			String strAliasCommand,
			//TemplateCommandStepViewObject
			TemplateCommandStepViewObject[] arrSteps
			)
		{
			// A new LoadableTypeViewObject is built from the assembly and type names on every
			// call.
			this.LoadableType = new LoadableTypeViewObject( strAssembly, strType );
			// Enabled is excluded from XML serialization and has no Serialize attribute. Objects
			// built by the parameterless constructor keep its default of true.
			this.Enabled = bEnabled;
			this.Name = strName;
			this.Description = strDescription;
			this.Special = bSpecial;
			this.Protocol = strProtocol;
			this.AliasCommand = strAliasCommand;
			// The array reference is stored as given, so changes by the caller show up here, and
			// null stays null.
			this.Steps = arrSteps;
		}

		/// <summary>
		/// Loadable type of the command.
		/// </summary>
		[Serialize]
		public LoadableTypeViewObject LoadableType;

		/// <summary>
		/// Name of the command. E.g. GetPosition.
		/// </summary>
		[Serialize]
		public String Name;

		/// <summary>
		/// Description of the command, e.g. Gets the positions from the database.
		/// </summary>
		[Serialize]
		public String Description;

		/// <summary>
		/// Special?
		/// </summary>
		[Serialize]
		public Boolean Special;

		/// <summary>
		/// Protocol the command has, so one GetPosition command uses WelmeRel Binary.
		/// </summary>
		[Serialize]
		public String Protocol;

		/// <summary>
		/// Enabled in the Edit Command dialog.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public bool Enabled = true;
		
		/// <summary>
		/// Alias of the command if it is for external API, e.g. GetPosition.
		/// </summary>
		[Serialize]
		public String AliasCommand;

		/// <summary>
		/// If the command really consitst of many different commands, like Command, Arguments.
		/// </summary>
		[Serialize]
		public TemplateCommandStepViewObject[] Steps;
	}
	#endregion
}
