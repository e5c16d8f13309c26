/*
 * Adds a _GetCrashData command, offered over tcp, sms and gprs, and passes any other name to
 * ATrackDeviceDefinition, whose result, which may be null, is returned as is.
 */
namespace WelmeRel.ATrack
{
	using WelmeRel.Online.Command;
	using WelmeRel.Online.Directory;


	public abstract class ATrackDeviceDefinitionWithCrash : ATrackDeviceDefinition
	{
		protected override DeviceDefinitionCommandProperty? RegisterCommad(GateCmd gateCommand)
		{
			DeviceDefinitionCommandProperty? retProperty = null;
			if (gateCommand.Name == "_GetCrashData")
				retProperty = new DeviceDefinitionCommandProperty(gateCommand.Name, new string[] { "tcp", "sms", "gprs" });
			else
				retProperty = base.RegisterCommad(gateCommand);

			return retProperty;
		}
	}
}
