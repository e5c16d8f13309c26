using System;
using Privitix.Directory;
using WelmeRel.Online;
using WelmeRel.Online.Directory;

namespace WelmeRel.Reporting.v3.Job
{
	/// <summary>
	/// How a report job is run and delivered.
	/// </summary>
	public class JobOptions
	{
		public JobOptions()
		{
			DoSend = SendReport.No;
			DeliveryTransaport = ReportDeliveryTransport.Email;
		}

		/// <summary>
		/// What happens with the result once the data is ready.
		/// </summary>
		public SendReport DoSend { get; set; }

		/// <summary>
		/// The renderer (format) of the result; 0 takes the report's own renderer.
		/// </summary>
		public int RendererID { get; set; }

		public ReportDeliveryTransport DeliveryTransaport { get; set; }

		/// <summary>
		/// The device (e-mail address) the result goes to; 0 sends to the report's recipients.
		/// </summary>
		public int RecipientDeviceID { get; set; }

		/// <summary>
		/// Moves the report period by this many periods (-1: the previous one).
		/// </summary>
		public int PeriodOffset { get; set; }

		/// <summary>
		/// The scheduled run the job belongs to, or 0.
		/// </summary>
		public int ScheduledReportStatusID { get; set; }

		/// <summary>
		/// The e-mail device of the current session's user.
		/// </summary>
		public static int GetRecipientDeviceID()
		{
			return GetRecipientDeviceID(Session.CurrentSession.User.Email);
		}

		/// <summary>
		/// The e-mail device of an address; one is created for an address no device has, owned by
		/// the external user as 061 makes the devices of outside addresses.
		/// </summary>
		public static int GetRecipientDeviceID(string strEmail)
		{
			if (string.IsNullOrEmpty(strEmail))
				throw new ReportingNoEmailException("Email is invalid");

			Device device = new Device();
			try
			{
				device.LoadByEmail(strEmail);
			}
			catch (Privitix.DAO.NotFoundException)
			{
				device = new Device();
			}

			if (device.IsNew)
			{
				device = GateUser.AddExternalUserEmailDevice(strEmail);
			}
			return device.ID;
		}
	}
}
