<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/BuddyTracker/WelmeRelComMaster.Master" Inherits="WelmeRel.BuddyTracker.WebUI.Invite" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<asp:Literal ID="BT_INVITE_MANAGEINVITE_TITLE" runat="server" />
<asp:Label ID="LabelInviteMessage" runat="server" />
<asp:PlaceHolder ID="PlaceHolderInvites" runat="server">
<asp:Literal ID="BT_INVITE_INVITEWIZ_ACCEPTINFOTEXT" runat="server" />
<asp:GridView ID="GridViewInvites" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewInvites_RowCommand">
<Columns>
<asp:BoundField DataField="group_name" />
<asp:TemplateField><ItemTemplate><asp:LinkButton runat="server" CommandName="Accept" CommandArgument='<%# Eval("group_id") %>' Text="Accept" /> <asp:LinkButton runat="server" CommandName="Deny" CommandArgument='<%# Eval("group_id") %>' Text="Deny" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:PlaceHolder>
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:Literal ID="BT_INVITE_MANAGEBUDDY_TITLE" runat="server" />
<asp:GridView ID="GridViewBuddyList" runat="server" AutoGenerateColumns="false" DataKeyNames="user_id" AllowPaging="true" OnRowEditing="GridViewBuddyList_RowEditing" OnRowCancelingEdit="GridViewBuddyList_RowCancelingEdit" OnRowDeleting="GridViewBuddyList_RowDeleting" OnPageIndexChanging="GridViewUniversal_PageIndexChanging" OnRowDataBound="GridViewBuddyList_RowDataBound">
<Columns>
<asp:BoundField DataField="username" ReadOnly="true" />
<asp:TemplateField><ItemTemplate><asp:Label ID="LabelAdminRightName" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:CommandField ShowEditButton="true" ShowDeleteButton="true" />
</Columns>
</asp:GridView>
<asp:Label ID="LabelErrorMessageManageBuddys" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_INVITESTEP1OF2TITLE" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_STEP1TEXT1" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_STEP1TEXT2" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_STEP1TEXT3" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_STEP1TEXT4" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_INVITESTEP2OF2TITLE" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_INVITESTEP2OF2EMAIL" runat="server" />
<input type="text" id="tbInviteEmail" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_INVITESTEP2OF2TEXT1" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_INVITESTEP2OF2MEASSAGE" runat="server" />
<asp:Literal ID="BT_INVITE_INVITEWIZ_COMPLETE" runat="server" />
</asp:Content>
