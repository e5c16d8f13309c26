/*
 * Lists the users of a view on a mobile page. Page_Load builds a presenter around this page, runs
 * the base load, then raises OnInitView on the first request only. Directory and CallaVex errors
 * send the user to the login view with a message; any other error is only logged. ListUsersInView
 * sorts the users and binds them to the repeater, whose per-row handler builds a map link and
 * colours the position time.
 */
using System;
using System.Collections.Generic;
using WelmeRel.VehicleTracker.Presentation.Mobile;
using NLog;
using WelmeRel.Online;
using WelmeRel.Online.Directory;
using Privitix.Directory;

namespace WelmeRel.VehicleTracker.WebUI.Mobile
{
  public class users : BaseView, IUsersView
  {
    protected System.Web.UI.WebControls.PlaceHolder PlaceHolderNavigation;
    protected System.Web.UI.WebControls.Label LabelNoUsersInView;
    protected System.Web.UI.WebControls.Repeater RepeaterUsers;

    Logger m_nlog = LogManager.GetCurrentClassLogger();
    public override event EventHandler OnInitView;

    protected override void Page_Load(object sender, EventArgs e)
    {
      try
      {
        // The presenter gets this page before OnInitView is raised, so any handler it attaches is
        // already in place.
        var p = new UsersPresenter(this);

        base.Page_Load(sender, e);

        // Postbacks skip the event, so the list is only loaded on the first request.
        if (!Page.IsPostBack)
        {
          if (OnInitView != null)
            OnInitView(this, EventArgs.Empty);
        }
      }
      catch (DirectoryException dex)
      {
        var args = new Dictionary<string, string>();
        // The language key is preferred, and the raw message is used when it is null.
        args.Add("msg", dex.LanguageKey != null ? dex.LanguageKey : dex.Message);
        ChangeView("login", args);
      }
      catch (CallaVexException ggEx)
      {
        var args = new Dictionary<string, string>();
        args.Add("msg", ggEx.LanguageKey != null ? ggEx.LanguageKey : ggEx.Message);
        ChangeView("login", args);
      }
      catch (Exception ex)
      {
        // The page still renders, without a redirect or a user list.
        m_nlog.ErrorException(ex.GetType().ToString(), ex);
        m_nlog.Error("Error init summary view. Message = {0}", ex.Message);
      }
    }

    #region IUsersView Members

    public override string Name
    {
      get { return "users"; }
    }

    #endregion

    protected override bool Updateable
    {
      get { return true; }
    }

    protected override string BackPage
    {
      get { return "summary.aspx"; }
    }

    protected override System.Web.UI.Control NavigationPlaceHolder
    {
      get { return this.PlaceHolderNavigation; }
    }

    public int ViewID
    {
      get
      {
        // A missing "v" converts to 0, while a non-numeric value throws.
        return Convert.ToInt32(Request.QueryString["v"]);
      }
    }

    public void ListUsersInView(IEnumerable<GateUserBag> users)
    {
      var usersList = new List<GateUserBag>(users);
      // Lowercasing gives case-insensitive order, so "bob" comes before "Carl".
      usersList.Sort((GateUserBag a, GateUserBag b) =>
        {
          return a.Name.ToLowerInvariant().CompareTo(b.Name.ToLowerInvariant());
        });

      LabelNoUsersInView.Visible = usersList.Count == 0;
      RepeaterUsers.DataSource = usersList;
      RepeaterUsers.DataBind();
    }

    protected void RepeaterUsers_ItemDataBound(object sender,
      System.Web.UI.WebControls.RepeaterItemEventArgs e)
    {
      var aUser = e.Item.FindControl("aUser") as System.Web.UI.WebControls.HyperLink;
      var label = e.Item.FindControl("LabelPositionTime") as System.Web.UI.WebControls.Label;

      // Rows without an "aUser" link are skipped.
      if (aUser != null)
      {
        var user = (GateUserBag)e.Item.DataItem;

        var args = new Dictionary<string,string>();
        args.Add("u", user.Id.ToString());
        // The view id is passed on unchanged, so the map page keeps the same view.
        args.Add("v", Request.QueryString["v"]);

        aUser.NavigateUrl = BuildNavigateToURL("map.aspx", args);
        aUser.Text = System.Web.HttpUtility.HtmlEncode(user.Name);
        label.Text = FormatDate(user.TrackPoint.UTC);
        // Green when the status has the Connected flag set, red otherwise.
        label.ForeColor = ((user.GetStatus(600) & GateUserNetStatus.Connected) > 0)
          ? System.Drawing.Color.Green : System.Drawing.Color.Red;
      }
    }
  }
}
