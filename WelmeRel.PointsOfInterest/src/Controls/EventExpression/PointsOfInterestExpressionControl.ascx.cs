/*
 * Edits the points-of-interest settings of an event expression in a web form: the categories to
 * watch, whether to react on enter or exit, and a tolerance shown in the user's geofence-radius
 * unit. FromEventExpression fills the controls from a stored expression. ToEventExpression reads
 * the controls back into a new or reloaded expression. Tolerance is converted between the stored
 * value and the display unit in both directions, and a non-positive result falls back to 100.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;

using Privitix;
using Privitix.DAO;
using Privitix.Web.UI;
using Privitix.Geo;
using WelmeRel.Online;
using WelmeRel.Online.Event;
using WelmeRel.WebControls;
using WelmeRel.WebControls.EventExpressions;
using WelmeRel.PointsOfInterest.EventExpression;

namespace WelmeRel.PointsOfInterest.Controls.EventExpression
{
	public class PointsOfInterestExpressionControl : UserControlBase, IEventExpressionControl
	{
		protected System.Web.UI.WebControls.Label LabelCategory;
		protected System.Web.UI.WebControls.CheckBoxList CheckBoxListCategory;

		protected System.Web.UI.HtmlControls.HtmlInputHidden hidden;

		protected System.Web.UI.WebControls.Label LabelAction;
		protected System.Web.UI.WebControls.DropDownList DropDownListAction;

		protected System.Web.UI.WebControls.Label LabelTolerance;
		protected System.Web.UI.WebControls.TextBox TextBoxTolerance;
		protected System.Web.UI.WebControls.Label LabelToleranceUnit;

		public event EventHandler OnIsDirty;

		protected override void Page_Load(object sender, EventArgs e)
		{
			base.Page_Load (sender, e);
			LabelCategory.Text = WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_CATEGORY"];
			LabelAction.Text = WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_ACTION"];
			LabelTolerance.Text = WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_TOLERANCE"];
			// The unit label shows the target unit of GEOFENCE_RADIUS, the same measure used to
			// convert the tolerance.
			LabelToleranceUnit.Text = WebContext.Locale.Lang["Units"].Server[
				WebContext.Locale.Measurement.Measures["GEOFENCE_RADIUS"].TargetUnit.Name];
		}

		#region IEventExpressionControl Members

		public WelmeRel.Online.Event.EventExpression ToEventExpression(int iEventExpressionID)
		{
			PointOfInterestEventExpression expression = new PointOfInterestEventExpression();

			// A positive ID reloads the stored expression, so fields not edited here keep their
			// values; zero or less starts a new one.
			if (iEventExpressionID > 0)
				expression.LoadByID(iEventExpressionID);

			// Categories are rebuilt from the checked boxes only; the disabled placeholder with
			// value -1 fails the positive-ID test.
			expression.Categories.Clear();
			foreach (ListItem categoryitem in CheckBoxListCategory.Items)
			{
				int iCategoryId = int.Parse(categoryitem.Value);
				if (iCategoryId > 0 && categoryitem.Selected)
					expression.Categories.Add(iCategoryId);
			}

			int iAction = 0;
			// If the selected value doesn't parse, Action keeps its loaded or default value.
			if (int.TryParse(DropDownListAction.SelectedValue, out iAction))
				expression.Action = (PointOfInterestAction) iAction;

			int iTolerance = 100;
			// A failed parse sets iTolerance to 0, so the fallback below stores 100; a parsed
			// entry is converted from the display unit and truncated, e.g. "0" converts to 0 and
			// is stored as 100.
			if (int.TryParse(TextBoxTolerance.Text, NumberStyles.Float, WebContext.Locale.CultureInfo, out iTolerance))
				iTolerance = (int) WebContext.Locale.Measurement.Convert("GEOFENCE_RADIUS", iTolerance).Value;

			expression.Tolerance = iTolerance > 0 ? iTolerance : 100;
			return expression;
		}

		public void FromEventExpression(WelmeRel.Online.Event.EventExpression expression)
		{
			// Expressions of any other type are ignored and the controls keep their current state.
			PointOfInterestEventExpression poiExpression = expression as PointOfInterestEventExpression;
			if (poiExpression != null)
			{
				BindCategories(poiExpression.Categories.ToArray());
				BindAction(poiExpression.Action);

				int iTolerance = (int) WebContext.Locale.Measurement.InverseConvert(
					"GEOFENCE_RADIUS", poiExpression.Tolerance).Value;

				TextBoxTolerance.Text = (iTolerance > 0 ? iTolerance : 100).ToString(WebContext.Locale.CultureInfo);
			}
		}

		#endregion

		protected void BindCategories(int[] Selected)
		{
			// Items are added only when the list is empty, so if it already holds items the
			// Selected argument changes nothing.
			if (CheckBoxListCategory.Items.Count == 0)
			{
				LocationCategoryReader reader = new LocationCategoryReader(); 
				foreach (LocationCategoryBag bag in reader.GetCategoriesByApplication(WebContext.Application.ID))
				{
					ListItem item = new ListItem(bag.Name, bag.ID.ToString());
					item.Selected = Array.IndexOf(Selected, bag.ID) > -1;
					CheckBoxListCategory.Items.Add(item);
				}

				// When the application has no categories, a disabled placeholder is shown instead
				// of an empty list.
				if (CheckBoxListCategory.Items.Count == 0)
				{
					CheckBoxListCategory.Items.Add(new ListItem(WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_NO_CATEGORIES"], "-1"));
					CheckBoxListCategory.Items[0].Enabled = false;
				}
			}
		}

		protected void BindAction(PointOfInterestAction action)
		{
			DropDownListAction.Items.Add(new ListItem(
				WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_ACTION_ENTER"],
				((int) PointOfInterestAction.Enter).ToString()));

			DropDownListAction.Items.Add(new ListItem(
				WebContext.Locale.Lang["PointsOfInterest"].Server["POI_EXP_ACTION_EXIT"],
				((int) PointOfInterestAction.Exit).ToString()));

			// The action must be Enter or Exit, because ASP.NET raises an exception when
			// SelectedValue names no item in the list.
			DropDownListAction.SelectedValue = ((int) action).ToString();
		}
	}
}
