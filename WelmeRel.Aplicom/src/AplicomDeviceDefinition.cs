/*
 * Base for Aplicom device definitions: puts their fields in the Aplicom namespace, maps selected
 * device fields onto default fields, and registers no commands.
 */
using Privitix.Message;
using WelmeRel.Online.Directory;
using Privitix.Serialization;
using WelmeRel.Online.Command;

namespace WelmeRel.Aplicom
{
	public abstract class AplicomDeviceDefinition : DeviceDefinition
	{
		#region Constructor

		protected AplicomDeviceDefinition()
		{
		}

		#endregion
		#region Properties
		
		[SerializeAttribute()]
		protected override string NamespaceName
		{
			get
			{
				return "Aplicom";
			}
		}

		/// <summary>
		/// Maps by device field name: SOS goes to the default SOS field and IGN to Ignition, with
		/// true passed only for IGN; any other name returns null. The .Value calls throw if the
		/// default field is not found.
		/// </summary>
		protected override MessageFieldDictionaryEntry? InstallDefaultMapperEntryFor(
			MessageField inField, MessageFieldDictionary defaultMapper)
		{
			MessageFieldDictionaryEntry? result = null;

			MessageNamespace mnsWelmeRel = MessageNamespace.GetDefaultNamespace();
			MessageFieldReader mfrDefault = MessageFieldReader.GetReader();

			switch (inField.Name)
			{
				case "SOS":
					result = defaultMapper.NewFieldEntry(inField, mfrDefault.FindMessageField("SOS", mnsWelmeRel).Value, false);
					break;
				case "IGN":
					result = defaultMapper.NewFieldEntry(inField, mfrDefault.FindMessageField("Ignition", mnsWelmeRel).Value, true);
					break;
			}

			return result;
		}

		#endregion

		/// <summary>
		/// Returns null for every gate command.
		/// </summary>
		protected override DeviceDefinitionCommandProperty? RegisterCommad(WelmeRel.Online.Command.GateCmd gateCommand)
		{
			return null;
		}
	}
}
