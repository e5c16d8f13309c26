/*
 * Gives SMS providers that need no settings of their own an empty details form. Loading and
 * resetting do nothing, validation reports nothing, and conversion returns a newly constructed
 * SmsRouteProviderBag.
 */
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Privitix.Nmea;
using WelmeRel.Online.Net;


using System.Data.SqlClient;


using WelmeRel;
using Privitix.Directory;
using Privitix.Validation;
using System.Collections.Generic;


using WelmeRel.Online.Net.Providers;
using Privitix.Message;

namespace WelmeRel.WebControls.Providers.Controls {
	public class BlockMessageProviderControl : DetailsControlBase {

		public override void FromProvider(SmsRouteProviderBag provider) {			

		}

		public override SmsRouteProviderBag ToProvider() {
			// BaseSmsProviderControl.ToProvider copies Url, credentials, CallInterval, the custom
			// values, Timeout, RouteLabel and the flags from this bag, so each of them keeps
			// whatever a new bag holds.
			return new SmsRouteProviderBag();
		}

		public override void ResetForm() {
		

		}

		public override IEnumerable<ValidationError> Validate() {
			return new ValidationError[0];
		}
	}
}
