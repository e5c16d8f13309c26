using System;
using Privitix.Directory;
using Privitix.Geo;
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
		/// G7: an event rule's script expression, run as the rule editor's test run does, on a vehicle's track point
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

		private static GateMessage Message(double dblLongitude, double dblLatitude, GateUser user)
		{
			TrackPoint tp = new TrackPoint(new Position(dblLongitude, dblLatitude), new Velocity(10d, 90d), DateTime.UtcNow);
			return new GateMessage(tp, new GateMessageRecord[0], DateTime.UtcNow, user.ID, 0);
		}
	}
}
