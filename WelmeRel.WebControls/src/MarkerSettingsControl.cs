/*
 * Lets a user pick a map marker colour from six presets shown as radio buttons in a grid, or type
 * a six-digit hex value, and stores it as the "MarkerColor" user attribute. BindControls must run
 * first so UserID is in view state. SelectedColor then reads the stored attribute through
 * AttributeSource, where the template default "000000" can fill in. Saving validates the value,
 * writes it in a transaction, clears both caches and rebinds the grid.
 */
using static Privitix.Localization.Language;
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Privitix.Directory;
using System.Collections.Generic;
using Privitix.DAO;
using Privitix.Web.UI;
using System.Globalization;

namespace WelmeRel.WebControls
{
   public class MarkerSettingsControl : UserAttributeControlBase
   {
      protected GridView GridViewMarkerColor;
      protected TextBox TextBoxColor;
      protected Button ButtonSave;
      protected Label LabelError;

      private Attribute<string> m_strAtrMarkerColor = null;
      /// <summary>
      /// Set during grid binding when a preset row matches the stored colour; if none does, the
      /// stored value goes into the text box instead, so "ab12cd" appears as "AB12CD".
      /// </summary>
      private bool m_bFoundColor = false;

      protected override void Page_Load(object sender, EventArgs e)
      {
         LabelError.Text = string.Empty;
         base.Page_Load(sender, e);
      }

      public void BindControls(User user)
      {
         UserID = user.ID;
         BindGridViewColor();
         Translate();
      }

      protected void Translate()
      {
         ButtonSave.Text = Lang.Server["MSC_BUTTON_SAVE"];
      }

      protected void BindGridViewColor()
      {
         m_bFoundColor = false;
         GridViewMarkerColor.DataSource = Colors;
         GridViewMarkerColor.DataBind();
         if (!m_bFoundColor)
         {
            TextBoxColor.Text = this.SelectedColor.Value.ToUpper();
         }
      }

      protected void GridViewMarkerColor_RowDataBound(object sender, GridViewRowEventArgs e)
      {
         if (e.Row.RowType == DataControlRowType.DataRow)
         {
            Literal literalRadio = e.Row.FindControl("LiteralRadionButton") as Literal;
            if (literalRadio != null)
            {
               bool bChecked = false;
               // Case-insensitive, so a stored "f8941d" checks the "F8941D" row.
               if (string.Compare(this.SelectedColor.Value, (string)e.Row.DataItem, true) == 0)
               {
                  m_bFoundColor = true;
                  bChecked = true;
               }

               // Every radio shares the name RadionGroup, which is the form key ButtonSave_Clicked
               // reads the chosen preset from.
               literalRadio.Text = string.Format("<input type=\"radio\" name=\"RadionGroup\" id=\"RowSelector{0}\" value=\"{1}\" {2} onclick='clearTextBox()' />",
                  e.Row.RowIndex,
                  e.Row.DataItem.ToString(),
                  bChecked ? "checked=\"checked\"" : string.Empty);
            }

            HtmlControl divColor = e.Row.FindControl("DivColor") as HtmlControl;
            if (divColor != null)
            {
               // Appends the colour to any existing inline style rather than replacing it.
               divColor.Attributes.Add("style", divColor.Attributes["style"] + ";background-color:#" + e.Row.DataItem);
            }
         }
      }

      protected void ButtonSave_Clicked(object sender, EventArgs e)
      {
         UserAttributeWriter bo = new UserAttributeWriter();
         Transaction tx = bo.BeginTransaction();
         try
         {
            string Selected = string.Empty;
            if (Selected != this.SelectedColor.Value)
            {
               // The text box wins when it holds six characters after removing '#', e.g. "#0072BC"
               // becomes "0072BC"; otherwise the posted radio value is used.
               Selected = TextBoxColor.Text.Replace("#", string.Empty);
            }

            if (Selected.Length != 6)
            {
               Selected = Request["RadionGroup"];
            }

            if (Selected.Length != 6)
            {
               throw new HttpException("MSC_ERROR_INVALID_COLOR");
            }
            try
            {
               // Parsing each two-character pair as hex rejects non-hex input, e.g. "0072BG" fails
               // on "BG"; the parsed numbers themselves are not kept.
               int r = int.Parse(Selected.Substring(0, 2), NumberStyles.HexNumber);
               int g = int.Parse(Selected.Substring(2, 2), NumberStyles.HexNumber);
               int b = int.Parse(Selected.Substring(4, 2), NumberStyles.HexNumber);
            }
            catch (FormatException)
            {
               throw new HttpException("MSC_ERROR_INVALID_COLOR");
            }
            bo.LoadByID(UserID);

            bo.Add(new Attribute<string>("MarkerColor", Selected));
            bo.Update();
            tx.Commit();
            // Clearing both caches makes the rebind read the newly saved colour from the store.
            SelectedColor = null;
            AttributeSource = null;
            BindGridViewColor();
         }
         catch (Exception ex)
         {
            tx.Rollback();
            // The exception message is used as a localization key, so the HttpException messages
            // thrown above are keys like MSC_ERROR_INVALID_COLOR.
            LabelError.Text = Lang.Server[ex.Message];
         }
      }

      public Attribute<string> SelectedColor
      {
         get
         {
            if (m_strAtrMarkerColor == null)
            {
               AttributeBase ab = AttributeSource.Find(delegate(AttributeBase attr)
               {
                  return (attr.Name == "MarkerColor");
               }
               );
               m_strAtrMarkerColor = ab as Attribute<string>;
            }
            return m_strAtrMarkerColor;
         }
         set
         {
            m_strAtrMarkerColor = value;
         }
      }

      /// <summary>
      /// Built fresh on each access; the base class uses it to filter the stored attributes and to
      /// supply defaults.
      /// </summary>
      public override List<AttributeBase> AttributeTemplate
      {
         get
         {
            return new List<AttributeBase>() {
               new Attribute<string>("MarkerColor", "000000")
            };
         }
      }

      protected string[] Colors
      {
         get
         {
            return new string[] { "000000", "959595", "F8941D", "0072BC", "00A651", "EE1C24" };
         }
      }
   }
}
