/*
 * Shows a user's groups under admin-right categories. SetDataSource links the admin_rights and
 * groups tables by admin_right_id and binds the repeater to admin_rights, after which Bind renders
 * it. Each category gets a localized label and a DataList of its child groups, limited to
 * VehicleGroup rows. Choosing a group stores the list's UniqueID and item index in view state, so
 * the highlight is restored on the next bind. It also raises SelectedGroupChanged with the group
 * id and whether the item showed its prospects placeholder.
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
using WelmeRel.Presentation;
using WelmeRel.Online;

namespace WelmeRel.WebControls
{
   public class MyGroupsControl : System.Web.UI.UserControl
   {
      protected Repeater RepeaterGrouping;

      public event SelectedGroupChangedEventHandler SelectedGroupChanged;

      private Module m_langControlLanguage = new Module();

      protected void Page_Load(object sender, EventArgs e)
      {

      }

      public void Bind()
      {
         RepeaterGrouping.DataBind();
      }

      public Module LanguageModule
      {
         get
         {
            return m_langControlLanguage;
         }
         set
         {
            m_langControlLanguage = value;
         }
      }

      /// <summary>
      /// A null DataSet leaves the current data source in place; Bind must still be called
      /// afterwards.
      /// </summary>
      public void SetDataSource(DataSet dsSource, string strRowFilter)
      {
         if (dsSource != null)
         {
            // The name check keeps a repeat call with the same DataSet from adding the relation
            // twice; false means no constraints are created.
            if (!dsSource.Relations.Contains("admin_rights"))
            {
               DataRelation dr = new DataRelation("admin_rights", dsSource.Tables["admin_rights"].Columns["admin_right_id"], dsSource.Tables["groups"].Columns["admin_right_id"], false);
               dsSource.Relations.Add(dr);
            }

            RepeaterGrouping.DataSource = dsSource.Tables["admin_rights"];
         }
      }

      protected void RepeaterGrouping_ItemDataBound(object sender, RepeaterItemEventArgs e)
      {

         ListItemType lit = e.Item.ItemType;
         if (lit == ListItemType.Item || lit == ListItemType.AlternatingItem)
         {
            DataRowView drv = e.Item.DataItem as DataRowView;

            if (drv != null)
            {
               Label lbl = e.Item.FindControl("LabelAdminRightName") as Label;

               // Example: an admin_right_name of "Owner" looks up BT_MASTER_ADMINRIGHT_OWNER.
               lbl.Text = LanguageModule.Server["BT_MASTER_ADMINRIGHT_" + drv["admin_right_name"].ToString().ToUpper()];

               DataList dlSub = e.Item.FindControl("DataListSubsection") as DataList;
               if (dlSub != null)
               {

                  // The child view holds the groups whose admin_right_id equals this category's,
                  // and the filter then keeps only rows whose bo_type is the VehicleGroup full
                  // type name.
                  DataView dv = drv.CreateChildView("admin_rights");
                  dv.RowFilter = string.Format("bo_type = '{0}'", typeof(WelmeRel.Online.VehicleGroup).FullName);
                  // Only the DataList whose UniqueID was stored gets the saved index, and it is
                  // set before DataBind so that item renders as selected.
                  if (ViewState["SelectedItem"] != null)
                  {
                     string[] ids = (string[])ViewState["SelectedItem"];
                     if (dlSub.UniqueID == ids[0])
                     {
                        dlSub.SelectedIndex = int.Parse(ids[1].ToString());
                     }
                  }
                  dlSub.DataSource = dv;
                  dlSub.DataBind();
               }
            }
         }
      }

      protected void DataListSubsection_OnItemCommand(object source, DataListCommandEventArgs e)
      {
         DataList dlSub = (DataList)source;
         if (e.CommandName == "Select")
         {
            string[] ids = new string[] { dlSub.UniqueID, e.Item.ItemIndex.ToString() };
            ViewState["SelectedItem"] = ids;

            if (SelectedGroupChanged != null)
            {
               GroupEventArgs gea = new GroupEventArgs();
               // CommandArgument must parse as an int group id; Group stays null, so the GroupID
               // setter's match check does not apply.
               gea.GroupID = int.Parse(e.CommandArgument.ToString());
               gea.SelectedIndex = e.Item.ItemIndex;
               PlaceHolder ph = e.Item.FindControl("PlaceHolderHasProspects") as PlaceHolder;
               if (ph != null)
               {
                  // The placeholder's visibility comes from the item binding below, so it is the
                  // only source of the invites flag.
                  if (ph.Visible)
                  {
                     gea.SelectedGroupHasInvites = true;
                  }
               }
               SelectedGroupChanged(this, gea);
            }
         }
      }

      protected void RepeaterSubsection_ItemDataBound(object sender, DataListItemEventArgs e)
      {
         switch (e.Item.ItemType)
         {
            case ListItemType.Item:
            case ListItemType.AlternatingItem:
            case ListItemType.SelectedItem:
            {
               // The data item may be a DataRow or a DataRowView; both are reduced to the
               // underlying row.
               DataRow dr = e.Item.DataItem as DataRow;
               if (dr == null)
               {
                  DataRowView drv = e.Item.DataItem as DataRowView;
                  if (drv != null)
                  {
                     dr = drv.Row;
                  }
               }

               if (dr != null)
               {
                  DataRow drParent = dr.GetParentRow("admin_rights");
                  if (drParent != null)
                  {
                     if (drParent["admin_right_name"] != null && drParent["admin_right_name"] != null)
                     {
                        // Only groups under Owner or Moderator are checked. Each linked user-group
                        // row is followed through group_to_user_groups and
                        // admin_rights_to_user_groups, and any "Prospect" right makes the
                        // placeholder visible. Those two relations must already exist in the
                        // DataSet, since SetDataSource adds only admin_rights.
                        if (drParent["admin_right_name"].ToString() == "Owner" || drParent["admin_right_name"].ToString() == "Moderator")
                        {
                           DataRow[] groupToUsersGroup = dr.GetChildRows("group_to_user_groups");
                           foreach (DataRow dRow in groupToUsersGroup)
                           {
                              DataRow drUserGroup = dRow.GetParentRow("admin_rights_to_user_groups");
                              if (drUserGroup["admin_right_name"].ToString() == "Prospect")
                              {
                                 PlaceHolder ph = e.Item.FindControl("PlaceHolderHasProspects") as PlaceHolder;
                                 if (ph != null)
                                 {
                                    ph.Visible = true;
                                 }
                              }
                           }
                        }
                     }
                  }
               }
            }
            break;
         }
      }
   }
}
