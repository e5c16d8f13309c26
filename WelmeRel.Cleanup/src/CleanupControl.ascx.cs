/*
 * Lists every loadable cleanup provider with a drop-down of retention periods, either for the site
 * (application ID 0) or for one application, and writes the chosen periods back. InitControl
 * stores the application ID in ViewState so it survives postbacks. It then loads the providers
 * found by base type, filters them, sorts them by name and binds them to a repeater. Each bound
 * row gets the provider's name, a hidden type ID and a period list chosen by the provider's
 * TimeSpan. Save reads those hidden IDs and selections back from the repeater rows, so InitControl
 * must have run on an earlier request.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Privitix.Reflection;
using Privitix.Web.UI;
using WelmeRel.Cleanup.Providers;

namespace WelmeRel.Cleanup
{
    public class CleanupControl : UserControl
    {
        protected Repeater RepeaterItems;

        public int ApplicationID
        {
            get
            {
                // The key includes the control ID, so several instances on one page keep separate
                // values. Before any set, Convert.ToInt32 of a null entry gives 0, which means
                // site level.
                return Convert.ToInt32(ViewState[ID + "_ApplicationID"]);
            }
            set
            {
                ViewState[ID + "_ApplicationID"] = value;
            }
        }

        public void InitControl(int iApplicationID)
        {
            ApplicationID = iApplicationID;

            m_InitItems();
        }

        private void m_InitItems()
        {
            TypeCollection collection = new TypeCollection();
            collection.LoadByBaseType(typeof(CleanupProvider));

            List<CleanupProvider> lstProv = new List<CleanupProvider>();
            foreach (LoadableType typeInfo in collection)
            {
                CleanupProvider prov = (CleanupProvider)TypeManager.Load(typeInfo, false);

                // At site level every provider is listed. At application level, providers whose
                // SiteOnly is true are left out.
                if ((ApplicationID > 0 && !prov.SiteOnly) || ApplicationID == 0)
                {
                    // Loads the stored row for this type and application, so Period and SitePeriod
                    // reflect what was saved before.
                    prov.Load(typeInfo.ID, ApplicationID);

                    lstProv.Add(prov);
                }
            }
            lstProv.Sort(delegate(CleanupProvider a, CleanupProvider b)
            {
                return String.Compare(a.Name, b.Name, StringComparison.InvariantCulture);
            });

            RepeaterItems.DataSource = lstProv;
            // The handler is attached just before DataBind so that each row is filled as it is
            // bound.
            RepeaterItems.ItemDataBound += new RepeaterItemEventHandler(RepeaterItems_ItemDataBound);
            RepeaterItems.DataBind();
        }

        private void RepeaterItems_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no provider and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                CleanupProvider prov = (CleanupProvider)e.Item.DataItem;
                Label labelItem = (Label)e.Item.FindControl("LabelItem");
                labelItem.Text = prov.Name;

                HiddenField hfTypeID = (HiddenField)e.Item.FindControl("HiddenFieldTypeID");
                // The type ID travels through the page in this hidden field so that Save can
                // reload the provider without rebuilding the list.
                hfTypeID.Value = prov.TypeID.ToString();

                Dictionary<string, PeriodHelper> dictPeriodLong = new Dictionary<string, PeriodHelper>()
                {
                    { "1 month", new PeriodHelper(0, 1, 0) },
                    { "2 months", new PeriodHelper(0, 2, 0) },
                    { "3 months", new PeriodHelper(0, 3, 0) },
                    { "6 months", new PeriodHelper(0, 6, 0) },
                    { "1 year", new PeriodHelper(1, 0, 0) },
                    { "18 months", new PeriodHelper(1, 6, 0) },
                    { "2 years", new PeriodHelper(2, 0, 0) },
                    { "3 years", new PeriodHelper(3, 0, 0) },
                    { "4 years", new PeriodHelper(4, 0, 0) },
                    { "5 years", new PeriodHelper(5, 0, 0) },
                    { "6 years", new PeriodHelper(6, 0, 0) },
                    { "7 years", new PeriodHelper(7, 0, 0) },
                    { "Keep forever", PeriodHelper.Empty }
                };

                Dictionary<string, PeriodHelper> dictPeriodShort = new Dictionary<string, PeriodHelper>()
                {
                    { "1 day", new PeriodHelper(0, 0, 1) },
                    { "2 days", new PeriodHelper(0, 0, 2) },
                    { "3 days", new PeriodHelper(0, 0, 3) },
                    { "7 days", new PeriodHelper(0, 0, 7) },
                    { "Keep forever", PeriodHelper.Empty }
                };

                Dictionary<string, PeriodHelper> dictPeriodAll = new Dictionary<string, PeriodHelper>()
                {
                    { "1 day", new PeriodHelper(0, 0, 1) },
                    { "2 days", new PeriodHelper(0, 0, 2) },
                    { "3 days", new PeriodHelper(0, 0, 3) },
                    { "7 days", new PeriodHelper(0, 0, 7) },
                    { "1 month", new PeriodHelper(0, 1, 0) },
                    { "2 months", new PeriodHelper(0, 2, 0) },
                    { "3 months", new PeriodHelper(0, 3, 0) },
                    { "6 months", new PeriodHelper(0, 6, 0) },
                    { "1 year", new PeriodHelper(1, 0, 0) },
                    { "18 months", new PeriodHelper(1, 6, 0) },
                    { "2 years", new PeriodHelper(2, 0, 0) },
                    { "3 years", new PeriodHelper(3, 0, 0) },
                    { "4 years", new PeriodHelper(4, 0, 0) },
                    { "5 years", new PeriodHelper(5, 0, 0) },
                    { "6 years", new PeriodHelper(6, 0, 0) },
                    { "7 years", new PeriodHelper(7, 0, 0) },
                    { "Keep forever", PeriodHelper.Empty }
                };

                Dictionary<string, PeriodHelper> dictPeriodDaysMonths = new Dictionary<string, PeriodHelper>()
                {
                    { "1 day", new PeriodHelper(0, 0, 1) },
                    { "2 days", new PeriodHelper(0, 0, 2) },
                    { "3 days", new PeriodHelper(0, 0, 3) },
                    { "7 days", new PeriodHelper(0, 0, 7) },
                    { "1 month", new PeriodHelper(0, 1, 0) },
                    { "2 months", new PeriodHelper(0, 2, 0) },
                    { "Keep forever", PeriodHelper.Empty }
                };

                Dictionary<string, PeriodHelper> dictPeriod = null;
                switch (prov.TimeSpan)
                {
                    case CleanupProvider.TimeSpanSpec.Short:
                        dictPeriod = dictPeriodShort;
                        break;
                    case CleanupProvider.TimeSpanSpec.Long:
                        dictPeriod = dictPeriodLong;
                        break;
                    case CleanupProvider.TimeSpanSpec.All:
                        dictPeriod = dictPeriodAll;
                        break;
                    case CleanupProvider.TimeSpanSpec.DaysAndMonths:
                        dictPeriod = dictPeriodDaysMonths;
                        break;
                }

                // At application level the site's period for this provider is the fallback value.
                // At site level there is nothing to fall back to, so Empty is used.
                PeriodHelper siteSkeleton = ApplicationID > 0 ? prov.SitePeriod : PeriodHelper.Empty;

                DropDownList ddlPeriod = (DropDownList)e.Item.FindControl("DropDownListPeriod");
                ddlPeriod.Items.Clear();

                foreach (var pair in dictPeriod)
                {
                    string strName = pair.Key;
                    PeriodHelper period = pair.Value;
                    // Only the "Keep forever" entry equals PeriodHelper.Empty.
                    bool bEmptyPeriod = period.CompareTo(PeriodHelper.Empty) == 0;

                    // The Empty entry is dropped only for an application whose site period is set.
                    // At site level, or when the site period is empty, every entry is added.
                    if (ApplicationID == 0 || siteSkeleton.IsEmpty || !bEmptyPeriod)
                    {
                        ddlPeriod.Items.Add(new ListItem(strName, period.ToString()));
                    }
                }

                if (ApplicationID > 0)
                {
                    // At application level, the last item added gets the " (default)" suffix. That
                    // is "Keep forever" when the site has no period, and otherwise the longest
                    // period in the chosen list, for example "7 years" for Long.
                    ListItem li = ddlPeriod.Items[ddlPeriod.Items.Count - 1];
                    li.Text += " (default)";
                }

                // An application with an empty period selects the site period instead. At site
                // level the stored period is selected as it is. The value is the same ToString
                // form used for the item values.
                PeriodHelper selPeriod = (ApplicationID == 0 || !prov.Period.IsEmpty) ? (prov.Period) : siteSkeleton;
                ddlPeriod.SelectedValue = selPeriod.ToString();
            }
        }

        public void Save()
        {
            foreach (RepeaterItem item in RepeaterItems.Items)
            {
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {
                    HiddenField hfTypeID = (HiddenField)item.FindControl("HiddenFieldTypeID");
                    int iTypeID = Convert.ToInt32(hfTypeID.Value);

                    DropDownList ddlPeriod = (DropDownList)item.FindControl("DropDownListPeriod");
                    // Parses the string that ToString wrote into the item value at bind time.
                    PeriodHelper period = new PeriodHelper(ddlPeriod.SelectedValue);

                    // A plain CleanupProvider is enough here because only the stored row is read
                    // and written, not any subclass behaviour.
                    CleanupProvider prov = new CleanupProvider();
                    prov.Load(iTypeID, ApplicationID);

                    // A non-empty choice is stored. Choosing Empty deletes an existing row (ID >
                    // 0) and writes nothing when no row exists, so the application falls back to
                    // the site period again.
                    if (!period.IsEmpty)
                    {
                        prov.Period = period;
                        prov.Update();
                    }
                    else
                    {
                        if (prov.ID > 0)
                        {
                            prov.Remove();
                            prov.Update();
                        }
                    }
                }
            }
        }
    }
}
