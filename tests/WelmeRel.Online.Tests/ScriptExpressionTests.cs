using System;
using System.Net.Sockets;
using Privitix.Directory;
using Privitix.Geo;
using Privitix.Nmea;
using Privitix.Nmea.Command;
using WelmeRel.Online.Directory;
using WelmeRel.Online.Event;
using WelmeRel.Online.Message;
using WelmeRel.Online.Scripting;
using Xunit;

namespace WelmeRel.Online.Tests
{
	[Collection("Gateway")]
	public class ScriptExpressionTests
	{
		public ScriptExpressionTests(GatewayFixture gateway)
		{
		}

		/// <summary>
		/// An event rule's script expression, run as the rule editor's test run does, on a vehicle's track point
		/// (JavaScript through the Jint engine).
		/// </summary>
		[Fact]
		public void ScriptExpressionIsEvaluatedOnTheTrackPoint()
		{
			GateUser user = new GateUser();
			user.LoadByUsername("_CMDUSER");
			ScriptExpression expression = new ScriptExpression();
			expression.Script = "return trackPoint.position.latitude > 59 && trackPoint.position.distance(18.0, 59.3) < 10000;";

			// The editor's test run happens in the session of the user who asks for it.
			using (AuthenticationManager.SwitchUser(user))
			{
				Assert.True(new EventScriptEvaluator().TestRun(Message(18.06, 59.33, user), expression, "", 0, user));
				Assert.False(new EventScriptEvaluator().TestRun(Message(11.97, 57.70, user), expression, "", 0, user));
			}
		}

		/// <summary>
		/// A rule with a script expression, saved as the rule editor saves it, fires on a live position that the device
		/// sends over TCP 30175 and its event is stored (the expression logs to the device's terminal through the
		/// rule's evaluation context).
		/// </summary>
		[Fact]
		public void ScriptExpressionRuleFiresOnALivePosition()
		{
			EventExpressionEvaluatorWriter rule = new EventExpressionEvaluatorWriter();
			rule.Name = "North";
			rule.ApplicationID = DeviceUser.Application.ID;
			ScriptExpression expression = new ScriptExpression();
			expression.Script = "return trackPoint.position.latitude > 61.5 && trackPoint.position.longitude < -20;";
			rule.Expressions.Add(expression);
			rule.Update();
			GatewayClient.Trusted(new SystemUser(), new DisconnectDeviceCmdBuilder(rule.ApplicationID, DisconnectDeviceCmdBuilder.DisconnectType.ApplicationID));

			NetworkStream stream;
			using (GatewayClient.Login(DeviceUser.USERNAME, DeviceUser.PASSWORD, out stream))
			{
				GatewayClient.Send(stream, new FRPOS(new Position(-20.5, 61.6), new Velocity(10, 90), DateTime.UtcNow, DeviceUser.USERNAME).ToSentence());
				Assert.Equal(1L, GatewayClient.Count("SELECT COUNT(*) FROM gate_event WHERE gate_event_expression_evaluator_id = ? AND user_id = ?", rule.ID, DeviceUser.User.ID));
			}
		}

		private static GateMessage Message(double dblLongitude, double dblLatitude, GateUser user)
		{
			TrackPoint tp = new TrackPoint(new Position(dblLongitude, dblLatitude), new Velocity(10d, 90d), DateTime.UtcNow);
			return new GateMessage(tp, new GateMessageRecord[0], DateTime.UtcNow, user.ID, 0);
		}
	}
}
