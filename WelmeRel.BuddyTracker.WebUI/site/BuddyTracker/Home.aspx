<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/BuddyTracker/WelmeRelComMaster.Master" Inherits="WelmeRel.BuddyTracker.WebUI.Home" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<asp:Literal ID="BT_HOME_LISTTITLE_MYBUDDIES" runat="server" />
<asp:Literal ID="BT_HOME_LISTTITLE_MYGROUPS" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_MAPOPTIONS" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_FOLLOWSELECTED" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_SENDING" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_NOTSENDING" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_PENDING" runat="server" />
<asp:Literal ID="BT_HOME_LEFTPANE_NEVERBEENSEEN" runat="server" />
<asp:Literal ID="BT_HOME_MIDDLEPANE_NOWSHOWING" runat="server" />
<asp:Literal ID="BT_HOME_MIDDLEPANE_POSITION" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_INFO" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_TRACKS" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_USERINFO" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_POSITIONINFO" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_USERNAME" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_LAT" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_SPEED" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_NAME" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_LON" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_ALT" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_UNITMETER" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_LASTUPDATED" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_HEADING" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_SELECTTRACK" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_DEFINETRACK" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_FORMATEX" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_START" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_DISTANCE" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_STOP" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_SELECTEDTRACKSTART" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_SELECTEDDISTANCE" runat="server" />
<asp:Literal ID="BT_HOME_INFOCONTROL_SELECTEDTRACKSTOP" runat="server" />
</asp:Content>
