/*
 * Base class for SOAP services. It opens a DAO round trip when the service is constructed. On
 * dispose, it ends that round trip, labelled with the concrete type name, and then ends the
 * session round trip.
 */
namespace Privitix.Web.Services.Soap
{
	using System.Web.Services;

	using Privitix.DAO;
	using Privitix.Directory;

	public abstract class SoapServiceBase : System.Web.Services.WebService
	{
		public SoapServiceBase()
		{
			DAOFactory.StartRoundTrip();
		}

		protected override void Dispose(bool disposing)
		{
			DAOFactory.EndRoundTrip(string.Format("{0} Service Call", this.GetType()));
			Privitix.Directory.Session.EndSessionRoundTrip();
			base.Dispose(disposing);
		}
	}
}
