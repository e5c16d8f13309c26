/*
 * Edits an application's optional properties (an expiry date, a user cap, a logout URL and a
 * password lifetime in days), each gated by its own enable checkbox, plus a live-data refresh
 * choice. InitControl must run first: it clears errors, unchecks everything and fills the year,
 * month and live-data lists that the ExpireUTC setter and the day rebuild depend on. Callers then
 * push stored values through the setters and read them back through getters that turn a disabled
 * or blank field into a neutral value (DateTime.MinValue, 0 or null). Validate checks only the
 * enabled fields and marks errors on labels and the error image. InitBatch reveals per-field
 * update checkboxes whose states the Update properties report.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using Privitix.Web.UI;

using Privitix.Directory;
using Privitix.Validation;

namespace WelmeRel.SiteAdmin.WebUI.Controls
{
    public partial class ApplicationPropertiesControl : UserControlBase, IValidatable
    {
        #region Variables and Properties

        /// <summary>
        /// Shared by every instance of the control; only Validate writes to it, and only warnings.
        /// </summary>
        private static NLog.Logger m_nlog = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Resets the control to a blank state and rebuilds every list, so it has to run before any
        /// setter selects a value. Each list starts with a placeholder valued -1 at index 0, which
        /// the getters and the day rebuild skip by testing SelectedIndex &gt; 0.
        /// </summary>
        public void InitControl()
        {
            LabelExpireError.Text = String.Empty;
            LabelMaxUsersError.Text = String.Empty;
            PropertiesErrorImage.Visible = false;

            // Every feature starts unchecked, and the Enabled lines below copy these states so the
            // inputs start disabled.
            CheckBoxEnableExpire.Checked = false;
            CheckBoxEnableMaxUsers.Checked = false;
            CheckBoxEnalbeLogoutURL.Checked = false;
            CheckBoxEnablePasswordExpire.Checked = false;

            DropDownListExpireYear.Enabled = CheckBoxEnableExpire.Checked;
            DropDownListExpireMonth.Enabled = CheckBoxEnableExpire.Checked;
            DropDownListExpireDay.Enabled = CheckBoxEnableExpire.Checked;
            TextBoxMaxUsers.Enabled = CheckBoxEnableMaxUsers.Checked;
            TextBoxLogoutURL.Enabled = CheckBoxEnalbeLogoutURL.Checked;
            TextBoxPasswordExpireDays.Enabled = CheckBoxEnablePasswordExpire.Checked;

            TextBoxMaxUsers.Text = String.Empty;
            // The bare prefix is the empty default; the LogoutURL getter treats text equal to it
            // as no URL at all.
            TextBoxLogoutURL.Text = "http://";

            DropDownListExpireYear.Items.Clear();
            DropDownListExpireYear.Items.Add(new ListItem("Year", "-1"));
            // Offers five past years through nine future ones: with current year Y the loop adds
            // Y-5 up to Y+9, fifteen entries after the placeholder, so a stored expiry outside
            // that span cannot be selected.
            for (int i = DateTime.UtcNow.Year - 5; i < DateTime.UtcNow.Year + 10; i++)
            {
                DropDownListExpireYear.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }

            DropDownListExpireMonth.Items.Clear();
            DropDownListExpireMonth.Items.Add(new ListItem("Month", "-1"));
            for (int i = 1; i <= 12; i++)
            {
                DropDownListExpireMonth.Items.Add(new ListItem(i.ToString(), i.ToString()));
            }

            DropDownListExpireDay.Items.Clear();
            // Days hold only the placeholder until a year and a month are chosen and the date
            // handler builds that month's list.
            DropDownListExpireDay.Items.Add(new ListItem("Day", "-1"));         
          
            LiveDataOptions.Items.Clear();
            LiveDataOptions.Items.Add(new ListItem("Live", "0"));
            // Empty on the first pass and "s" afterwards, so the items read "1 Second", "2
            // Seconds" up to "5 Seconds", valued 1 to 5 after "Live" valued 0.
            string forplural = "";
            for (int i = 1; i <= 5; i++)
			{
                LiveDataOptions.Items.Add(new ListItem(i + " Second" + forplural, i.ToString()));
                forplural = "s";
            }
            LiveDataOptions.SelectedValue = "1";
        }
            
        public DateTime ExpireUTC
        {
            get
            {
                // MinValue means no expiry; it is returned when the feature is disabled or any of
                // year, month or day is still on its placeholder.
                DateTime expireUTC = DateTime.MinValue;
                if (CheckBoxEnableExpire.Checked)
                {
                    if (DropDownListExpireDay.SelectedIndex > 0 && DropDownListExpireMonth.SelectedIndex > 0 && DropDownListExpireYear.SelectedIndex > 0)
                    {
                        // Builds midnight UTC of the chosen day from the three list values.
                        expireUTC = new DateTime(Int32.Parse(DropDownListExpireYear.SelectedValue), Int32.Parse(DropDownListExpireMonth.SelectedValue), Int32.Parse(DropDownListExpireDay.SelectedValue), 0, 0, 0, DateTimeKind.Utc);
                    }
                }
                return expireUTC;
            }
            set
            {
                // MinValue leaves the controls untouched rather than unchecking the feature.
                if (value != DateTime.MinValue)
                {
                    CheckBoxEnableExpire.Checked = true;
                    DropDownListExpireYear.SelectedValue = value.Year.ToString();
                    DropDownListExpireMonth.SelectedValue = value.Month.ToString();
                    // Year and month must be selected before this call, which rebuilds the day
                    // list for that month and enables the three lists now that the box is checked.
                    // Without it the day list would hold only its placeholder and the day could
                    // not be selected.
                    DropDownListExpireDate_SelectedIndexChanged(DropDownListExpireMonth, EventArgs.Empty);
                    DropDownListExpireDay.SelectedValue = value.Day.ToString();
                }
            }
            
        }

        public int MaxUsers
        {
            get
            {
                // Disabled or non-numeric text yields 0, the same value that means no cap, so the
                // getter never reports a parse failure; Validate does that.
                int maxUsers = 0;
                if (CheckBoxEnableMaxUsers.Checked)
                {
                    if (!Int32.TryParse(TextBoxMaxUsers.Text, out maxUsers))
                    {
                        maxUsers = 0;
                    }
                }
                return maxUsers;
            }
            set
            {
                // Zero or negative disables the field but leaves its previous text in the box.
                if (value > 0)
                {
                    CheckBoxEnableMaxUsers.Checked = true;
                    TextBoxMaxUsers.Enabled = true;
                    TextBoxMaxUsers.Text = value.ToString();
                }
                else
                {
                    CheckBoxEnableMaxUsers.Checked = false;
                    TextBoxMaxUsers.Enabled = false;
                }
            }
        }

        public string LogoutURL
        {
            get
            {
                string logoutURL = null;
                // Null when disabled or when the box still holds only the default prefix, so an
                // untouched box is not read as a URL.
                if (CheckBoxEnalbeLogoutURL.Checked && TextBoxLogoutURL.Text != "http://")
                {
                    logoutURL = TextBoxLogoutURL.Text;
                }
                return logoutURL;
            }
            set
            {
                // Null or empty disables the field and keeps any old text.
                if (!String.IsNullOrEmpty(value))
                {
                    CheckBoxEnalbeLogoutURL.Checked = true;
                    TextBoxLogoutURL.Enabled = true;
                    TextBoxLogoutURL.Text = value;
                }
                else
                {
                    CheckBoxEnalbeLogoutURL.Checked = false;
                    TextBoxLogoutURL.Enabled = false;
                }
            }
        }

        public int PasswordExpiresDays
        {
            get
            {
                // Follows the MaxUsers rules: disabled or unparsable text gives 0.
                int expireDays = 0;
                if (CheckBoxEnablePasswordExpire.Checked)
                {
                    if (!Int32.TryParse(TextBoxPasswordExpireDays.Text, out expireDays))
                    {
                        expireDays = 0;
                    }
                }
                return expireDays;
            }
            set
            {
                // As with MaxUsers, only a positive day count enables the field.
                if (value > 0)
                {
                    CheckBoxEnablePasswordExpire.Checked = true;
                    TextBoxPasswordExpireDays.Enabled = true;
                    TextBoxPasswordExpireDays.Text = value.ToString();
                }
                else
                {
                    CheckBoxEnablePasswordExpire.Checked = false;
                    TextBoxPasswordExpireDays.Enabled = false;
                }
            }
        }

        public string LiveData
        {
            // Passes the selected value straight through: "0" for live, "1" to "5" for seconds, as
            // built in InitControl.
            get { return LiveDataOptions.SelectedValue; }
            set { LiveDataOptions.SelectedValue = value; }
    	}
        
        public bool OverrideLiveData
	    {
		    get { return this.CheckBoxOverrideLiveData.Checked; }
	    }

        #endregion

        #region User Interface Events

        /// <summary>
        /// Handles changes to the expiry lists and is also called by the ExpireUTC setter. It syncs
        /// the lists' enabled state with the checkbox and, once year and month are both chosen,
        /// rebuilds the day list, which drops any earlier day selection.
        /// </summary>
        protected void DropDownListExpireDate_SelectedIndexChanged(object sender, EventArgs e)
        {
            DropDownListExpireYear.Enabled = CheckBoxEnableExpire.Checked;
            DropDownListExpireMonth.Enabled = CheckBoxEnableExpire.Checked;
            DropDownListExpireDay.Enabled = CheckBoxEnableExpire.Checked;

            if (DropDownListExpireYear.SelectedIndex > 0 && DropDownListExpireMonth.SelectedIndex > 0)
            {
                DropDownListExpireDay.Items.Clear();
                DropDownListExpireDay.Items.Add(new ListItem("Day", "-1"));

                DateTime dt = new DateTime(Int32.Parse(DropDownListExpireYear.SelectedValue), Int32.Parse(DropDownListExpireMonth.SelectedValue), 1);
                int month = dt.Month;
                // Walks from the 1st until the month rolls over, so the list gets exactly that
                // month's days: February of a leap year gives 1 to 29, April gives 1 to 30.
                do
                {
                    DropDownListExpireDay.Items.Add(new ListItem(dt.Day.ToString(), dt.Day.ToString()));
                    dt = dt.AddDays(1);

                } while (month == dt.Month);
            }
        }

        #endregion

        #region IValidatable Members

        [CustomValidation("APP_PROPERTIES")]
        public IEnumerable<ValidationError> Validate()
        {
            List<ValidationError> errors = new List<ValidationError>();

            // Only an enabled expiry is checked. If any list is still on its placeholder, -1
            // reaches the DateTime constructor, which throws ArgumentOutOfRangeException, and the
            // catch reports an invalid date.
            if (CheckBoxEnableExpire.Checked)
            {
                try
                {
                    DateTime dt = new DateTime(Int32.Parse(DropDownListExpireYear.SelectedValue), Int32.Parse(DropDownListExpireMonth.SelectedValue), Int32.Parse(DropDownListExpireDay.SelectedValue));
                }
                catch (Exception)
                {
                    m_nlog.Warn("Invalid expire date selected in create new application");
                    LabelExpireError.Text = "Invalid expire date";
                    errors.Add(new ValidationError("Invalid expire date", Severity.Error));
                }
            }

            if (CheckBoxEnableMaxUsers.Checked)
            {
                int i = 0;
                // A non-number and a value of 0 or below are both rejected, so an enabled cap must
                // be at least 1.
                if (!Int32.TryParse(TextBoxMaxUsers.Text, out i))
                {
                    m_nlog.Warn("Invlid max users format in create new application");
                    LabelMaxUsersError.Text = "Max users must be a number";
                    errors.Add(new ValidationError("Max users must be a number", Severity.Error));
                }
                else if (i <= 0)
                {
                    m_nlog.Warn("Max users must be greater than 0");
                    LabelMaxUsersError.Text = "Max users must be greater than 0.";
                    errors.Add(new ValidationError("Max users must be greater than 0", Severity.Error));
                }
            }

             if (CheckBoxEnablePasswordExpire.Checked)
            {
                int i = 0;
                // The same two checks as for max users, applied to the password lifetime.
                if (!Int32.TryParse(TextBoxPasswordExpireDays.Text, out i))
                {
                    LabelMaxUsersError.Text = "Number of days before password expires must be a number";
                    errors.Add(new ValidationError("Number of days before password expires must be a number", Severity.Error));
                }
                else if (i <= 0)
                {
                    m_nlog.Warn("Password expire days must be greater than 0");
                    LabelMaxUsersError.Text = "Password expire days must be greater than 0.";
                    errors.Add(new ValidationError("Password expire days must be greater than 0", Severity.Error));
                }
            }

             // Any failure shows the error image; only InitControl hides it again.
             if (errors.Count > 0)
             {
                 PropertiesErrorImage.Visible = true;
             }

            return errors;
        }

        /// <summary>
        /// Shows the per-field update checkboxes used when one edit is applied to several
        /// applications. The Update properties below read them, so the caller can apply only the
        /// ticked fields.
        /// </summary>
        public void InitBatch()
        {
            cbUpdateExpire.Visible = true;
            cbUpdateMaxUsers.Visible = true;
            cbUpdateLogoutURL.Visible = true;
            cbPasswordExpire.Visible = true;
            cbLiveData.Visible = true;
        }

        public bool UpdateExpire
        {
            get
            {
                return cbUpdateExpire.Checked;
            }
        }

        public bool UpdateMaxUsers
        {
            get
            {
                return cbUpdateMaxUsers.Checked;
            }
        }

        public bool UpdateLogoutURL
        {
            get
            {
                return cbUpdateLogoutURL.Checked;
            }
        }

        public bool UpdatePasswordExpire
        {
            get
            {
                return cbPasswordExpire.Checked;
            }
        }

        public bool UpdateLiveData
        {
            get
            {
                return cbLiveData.Checked;
            }
        }
      
        #endregion
    }
}
