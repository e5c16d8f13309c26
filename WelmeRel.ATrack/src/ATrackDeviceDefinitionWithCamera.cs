/*
 * Adds a _TakePicture command, offered over tcp only, to ATrack definitions, and every other
 * command name is passed on unchanged to the crash-capable base.
 */
namespace WelmeRel.ATrack
{
	using WelmeRel.Online.Command;
	using WelmeRel.Online.Directory;

	public abstract class ATrackDeviceDefinitionWithCamera : ATrackDeviceDefinitionWithCrash
	{
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? retProperty = null;
			if (gateCommand.Name == "_TakePicture")
				retProperty = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "tcp" });
			else
				retProperty = base.RegisterCommad(gateCommand);

			return retProperty;

		}
	}
}
