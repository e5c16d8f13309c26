/*
 * Edits the tolerance of a job event expression, converting between the locale's measurement unit
 * and the stored value under the "GEOFENCE_RADIUS" measure. ToEventExpression reads the textbox
 * into a new or loaded JobExpression; FromEventExpression writes a stored expression's tolerance
 * back into the textbox.
 */
using System;
using Privitix;
using Privitix.DAO;
using WelmeRel.Dispatch.Notification;
using WelmeRel.WebControls.EventExpressions;
using WelmeRel.Online.Event;

namespace WelmeRel.Dispatch.Web.Controls.EventExpressions
{
    public partial class JobExpressionControl : Privitix.Web.UI.UserControlBase, IEventExpressionControl
    {
        public event EventHandler OnIsDirty;

        public override string LanguageModuleName
        {
            get { return "Dispatch"; }
        }

        protected override void Page_Load(object sender, EventArgs e)
        {
            base.Page_Load(sender, e);

            lblTolerance.Text = Lang.Server["DISPATCH_EXPR_LABEL"];
            // The unit label comes from the target unit of the same measure used for conversion,
            // so the label matches the converted values.
            lblToleranceUnit.Text = WebContext.Locale.Lang["Units"].Server[WebContext.Locale.Measurement.Measures["GEOFENCE_RADIUS"].TargetUnit.Name];
        }

        public EventExpression ToEventExpression(int iEventExpressionID)
        {
            JobExpression expression = new JobExpression();
            // An ID of zero or less skips loading and starts from a new expression.
            if(iEventExpressionID>0) expression.LoadByID(iEventExpressionID);

            int tolerance = 100;
            // A parse failure sets tolerance to 0, so text like "abc" ends up as 100 below.
            if(int.TryParse(tbTolerance.Text, System.Globalization.NumberStyles.Float, WebContext.Locale.CultureInfo, out tolerance))
            {
                tolerance = (int)WebContext.Locale.Measurement.Convert("GEOFENCE_RADIUS", tolerance).Value;
            }
            expression.Tolerance = (tolerance > 0 ? tolerance : 100);

            return expression;
        }

        public void FromEventExpression(EventExpression expression)
        {
            JobExpression dispatchExpression = expression as JobExpression;
            if (dispatchExpression != null)
            {
                int tolerance = (int)WebContext.Locale.Measurement.InverseConvert("GEOFENCE_RADIUS", dispatchExpression.Tolerance).Value;
                tbTolerance.Text = (tolerance > 0 ? tolerance : 100).ToString(WebContext.Locale.CultureInfo);
            }
        }
    }
}
