/*
 * Lists four kinds of batch update: custom fields, devices, properties and user tags.
 */
namespace WelmeRel.Online.Services.Directory
{
	public enum BatchUpdateOperation
	{
		CustomFields,
		Devices,
		Properties,
		UserTags
	}
}
