/*
 * Builds the _BatchEditApplication command as a sequence of sentences, routed to a fixed batch
 * command device. Every specialised constructor chains to the two-argument one. That constructor
 * sets the route, writes the Operation sentence, then writes one Application sentence per
 * application. The specialised constructors then append their own payload after those sentences: a
 * BaseUrl sentence plus Property sentences, Feature sentences, or a single Template sentence.
 */
using System.Collections.Generic;
using Privitix.Directory;
using Privitix.Nmea;
using Privitix;
using Privitix.Directory.Security;

namespace WelmeRel.Online.Batch.Command
{
	public class BatchEditApplicationCmdBuilder : FRCMD
	{
        #region Constructors
        public BatchEditApplicationCmdBuilder(
				Operation operation,
                List<ApplicationBag> applications,
				Dictionary<string, object> properties,
				string strBaseUrl)
			: this(operation, applications)
		{
			NmeaBase valBaseURl = new FRVAL("BaseUrl", strBaseUrl);
			AddSentence(valBaseURl.ToSentence());
			
			// Each property is sent as "key=value" through string concatenation. A null value
			// therefore yields "key=".
			foreach (var property in properties)
			{
				FRVAL valProperty = new FRVAL("Property", property.Key + "=" + property.Value);
				AddSentence(valProperty.ToSentence());
			}
		}

		public BatchEditApplicationCmdBuilder(
				Operation operation,
                List<ApplicationBag> applications,
                FeatureCollection features)
			: this(operation, applications)
		{
            foreach (Feature aFeature in features)
                {
                    // A feature becomes "privilegeID_checked", for example "12_True". Each of its
                    // objects is also sent under the "Feature" key as
                    // "privilegeID_checked_objectID", for example "12_False_7". The number of
                    // underscore-separated parts is what tells the two forms apart.
                    FRVAL valFeature = new FRVAL("Feature", aFeature.Privilege.ID + "_" + aFeature.Checked);
                    AddSentence(valFeature.ToSentence());

                    foreach (FeatureObject oFeature in aFeature.Objects)
                    {
				FRVAL valFeatureObject = new FRVAL("Feature", aFeature.Privilege.ID + "_" + oFeature.Checked + "_" + oFeature.ID);
				AddSentence(valFeatureObject.ToSentence());
			}
                }
		}

		public BatchEditApplicationCmdBuilder(
				Operation operation,
                List<ApplicationBag> applications,
				int iTemplateID)
			: this(operation, applications)
		{
			FRVAL valTemplate = new FRVAL("Template", iTemplateID.ToString());
			AddSentence(valTemplate.ToSentence());
		}

		public BatchEditApplicationCmdBuilder(
				Operation operation,
				List<ApplicationBag> applications)
			: base(null, "_BatchEditApplication", ParameterType.Nmea, 0, null)
		{
			m_SetRoute();

			// The operation enum is sent by its ToString name.
			FRVAL valOperation = new FRVAL("Operation", operation.ToString());
			AddSentence(valOperation.ToSentence());

			foreach (var app in applications)
			{
				FRVAL val = new FRVAL("Application", app.ID);
				AddSentence(val.ToSentence());
			}
        }
        #endregion

		/// <summary>
		/// Resolves the route by loading the batch command user by username, then that user's
		/// device named _BATCHCMDDEVICE. The command is routed to that device over tcp under the
		/// current session's application ID.
		/// </summary>
		private void m_SetRoute()
		{
			// Find _BatchCmdDevice
			GateUser gateUser = new GateUser();
            gateUser.LoadByUsername(User.BATCHCMD_USERNAME);
            WelmeRel.Online.Directory.Device device = new WelmeRel.Online.Directory.Device();
			device.LoadByNameAndOwner("_BATCHCMDDEVICE", gateUser);
			SetRoute(new ROUTE("device", device.ID.ToString(), "tcp", Session.CurrentSession.ApplicationID));
		}
    }
}
