using System;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class GotopDriverTests
	{
		public GotopDriverTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// The Gotop part has definitions only: the scan installs its four models in namespace "Gotop", each with the
		/// family field Status, and their default mappers map the alarms (SOS) onto the server's fields.
		/// </summary>
		[Fact]
		public void DefinitionsInstallWithFieldsAndMappers()
		{
			Assert.Equal(4L, Convert.ToInt64(TemplateMapperDevices.Scalar("SELECT COUNT(*) FROM device_def d JOIN msg_namespace n ON n.msg_ns_id = d.msg_ns_id " +
				"JOIN device_def_field df ON df.dev_def_id = d.dev_def_id JOIN msg_field f ON f.msg_field_id = df.msg_field_id WHERE n.name = ? AND f.name = ?", "Gotop", "Status")));
			Assert.Equal(4L, Convert.ToInt64(TemplateMapperDevices.Scalar("SELECT COUNT(*) FROM device_def d JOIN msg_namespace n ON n.msg_ns_id = d.msg_ns_id " +
				"JOIN msg_field_dictionary_entry e ON e.msg_field_dict_id = d.template_msg_field_dict_id JOIN msg_field fi ON fi.msg_field_id = e.in_msg_field_id " +
				"JOIN msg_field fo ON fo.msg_field_id = e.out_msg_field_id WHERE n.name = ? AND fi.name = ? AND fo.name = ?", "Gotop", "SOS", "SOS")));
		}
	}
}
