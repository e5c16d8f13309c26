<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/BuddyTracker/WelmeRelComMaster.Master" Inherits="WelmeRel.BuddyTracker.WebUI.GroupBrowser" %>
<%@ Register TagPrefix="uc" TagName="MyGroupsControl" Src="~/WebControls/MyGroupsControl.ascx" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<asp:Literal ID="BT_GROUPS_LEFTPANE_MYGROUPSTITLE" runat="server" />
<uc:MyGroupsControl ID="MyGroupsControl1" runat="server" OnSelectedGroupChanged="MyGroupsControl1_OnSelectedGroupChanged" />
<asp:Literal ID="BT_GROUPS_LEFTPANE_NEWPROSPECTS" runat="server" />
<asp:PlaceHolder ID="PlaceHolderGroupTabs" runat="server" Visible="false">
<asp:Label ID="LabelSelectedGroup" runat="server" />
<asp:LinkButton ID="LinkButtonGroupBrowserGroupInfo" runat="server" CausesValidation="false" OnClick="LinkButtonGroupBrowserGroupInfo_Click"><asp:Literal ID="BT_GROUPS_GROUPDETAILS_MENUINFO" runat="server" /></asp:LinkButton>
<asp:PlaceHolder ID="PlaceHolderGroupDetailsTabs" runat="server" Visible="false">
<asp:LinkButton ID="LinkButtonGroupBrowserGroupMap" runat="server" CausesValidation="false" OnClick="LinkButtonGroupBrowserGroupMap_Click"><asp:Literal ID="BT_GROUPS_GROUPDETAILS_MENUMAP" runat="server" /></asp:LinkButton>
<asp:LinkButton ID="LinkButtonGroupBrowserGroupMembers" runat="server" CausesValidation="false" OnClick="LinkButtonGroupBrowserGroupMembers_Click"><asp:Literal ID="BT_GROUPS_GROUPDETAILS_MENUMEMBERLIST" runat="server" /></asp:LinkButton>
</asp:PlaceHolder>
</asp:PlaceHolder>
<asp:MultiView ID="MultiViewGroupDetails" runat="server" ActiveViewIndex="3" OnActiveViewChanged="MultiViewGroupDetails_ActiveViewChanged">
<asp:View ID="ViewGroupInfo" runat="server">
<asp:FormView ID="FormViewGroupInfo" runat="server" DataKeyNames="group_id" OnDataBound="FormViewGroupInfo_DataBound" OnItemCommand="FormViewGroupInfo_ItemCommand" OnItemUpdating="FormViewGroupInfo_ItemUpdating" OnModeChanging="FormViewGroupInfo_ModeChanging">
<ItemTemplate>
<%# Eval("group_name") %> <%# Eval("group_description") %>
<asp:Label ID="LabelGroupIsPublic" runat="server" />
<asp:Label ID="LabelGroupOwner" runat="server" />
<asp:Button ID="ButtonJoinGroup" runat="server" CommandName="Join" CausesValidation="false" />
<asp:Button ID="ButtonQuitGroup" runat="server" CommandName="Quit" CausesValidation="false" />
<asp:PlaceHolder ID="PlaceHolderOperatorControls" runat="server" Visible="false">
<asp:Button ID="ButtonEditGroup" runat="server" CommandName="Edit" CausesValidation="false" />
<asp:PlaceHolder ID="tableHPI" runat="server" Visible="false">
<asp:TextBox ID="TextBoxAddReferrer" runat="server" />
<asp:Button ID="ButtonAddReferrer" runat="server" CommandName="AddReferer" CausesValidation="false" />
<asp:GridView ID="GridViewReferrers" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewReferrers_RowCommand" OnRowDeleting="GridViewReferrers_RowDeleteing">
<Columns>
<asp:TemplateField><ItemTemplate><%# Container.DataItem %> <asp:LinkButton runat="server" CommandName="delete" CommandArgument='<%# Container.DataItem %>' Text="Delete" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:PlaceHolder>
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderPublicLink" runat="server" Visible="false"><asp:HyperLink ID="HyperLinkGroupURL" runat="server" /></asp:PlaceHolder>
<asp:Literal ID="LiteralGroupFormViewMessage" runat="server" />
<asp:Label ID="LabelGroupFormViewError" runat="server" />
</ItemTemplate>
<EditItemTemplate>
<%# Eval("group_name") %>
<asp:TextBox ID="TextBoxEditGroupDescription" runat="server" Text='<%# Eval("group_description") %>' />
<asp:CheckBox ID="CheckBoxSetPublic" runat="server" Text="Public group" />
<asp:Button ID="ButtonEditGroupUpdate" runat="server" CommandName="Update" CausesValidation="false" />
<asp:Button ID="ButtonEditGroupCancel" runat="server" CommandName="Cancel" CausesValidation="false" />
<asp:Literal ID="LiteralGroupFormViewMessage" runat="server" />
<asp:Label ID="LabelGroupFormViewError" runat="server" />
</EditItemTemplate>
</asp:FormView>
</asp:View>
<asp:View ID="ViewGroupMap" runat="server" />
<asp:View ID="ViewGroupsMembers" runat="server">
<asp:GridView ID="GridViewGroupOwners" runat="server" AutoGenerateColumns="false">
<Columns><asp:BoundField DataField="username" /></Columns>
</asp:GridView>
<asp:GridView ID="GridViewGroupOperators" runat="server" AutoGenerateColumns="false" OnSelectedIndexChanging="GridViewGroupOperators_SelectedIndexChanging" OnRowCommand="GridViewGroupMembers_OnRowCommand" OnRowDataBound="GridViewGroupMembers_RowDataBound">
<Columns>
<asp:BoundField DataField="username" />
<asp:TemplateField><ItemTemplate><asp:Image ID="ImageDataStatus" runat="server" ImageUrl="{0}" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField Visible="false"><ItemTemplate><asp:LinkButton ID="LinkButtonChangeToMember" runat="server" CommandName="ChangeAdminRightsToMember" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField Visible="false"><ItemTemplate><asp:LinkButton ID="LinkButtonRemoveMember" runat="server" CommandName="Remove" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:GridView ID="GridViewGroupMembers" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewGroupMembers_OnRowCommand" OnRowDataBound="GridViewGroupMembers_RowDataBound">
<Columns>
<asp:BoundField DataField="username" />
<asp:TemplateField><ItemTemplate><asp:Image ID="ImageDataStatus" runat="server" ImageUrl="{0}" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField Visible="false"><ItemTemplate><asp:LinkButton ID="LinkButtonChangeToModerator" runat="server" CommandName="ChangeAdminRightsToModerator" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField Visible="false"><ItemTemplate><asp:LinkButton ID="LinkButtonRemoveMember" runat="server" CommandName="Remove" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:PlaceHolder ID="PlaceHolderOperatorPanel" runat="server">
<asp:GridView ID="GridViewProspects" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewGroupMembers_OnRowCommand" OnRowDataBound="GridViewGroupMembers_RowDataBound">
<Columns>
<asp:BoundField DataField="username" />
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonAccept" runat="server" CommandName="Accept" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /> <asp:LinkButton ID="LinkButtonDeny" runat="server" CommandName="Deny" CommandArgument='<%# Eval("user_id") %>' CausesValidation="false" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:PlaceHolder>
<asp:Label ID="LabelGroupMembersMessage" runat="server" />
</asp:View>
<asp:View ID="ViewTopLists" runat="server">
<asp:GridView ID="GridViewNewGroups" runat="server" AutoGenerateColumns="false" DataKeyNames="group_id,group_name" OnSelectedIndexChanging="GridViewUniversal_SelectedIndexChanging" OnSelectedIndexChanged="GridViewSelectGroup_SelectedIndexChanged">
<Columns><asp:ButtonField DataTextField="group_name" CommandName="Select" CausesValidation="false" /></Columns>
</asp:GridView>
<asp:GridView ID="GridViewPopularGroups" runat="server" AutoGenerateColumns="false" DataKeyNames="group_id,group_name" OnSelectedIndexChanging="GridViewUniversal_SelectedIndexChanging" OnSelectedIndexChanged="GridViewSelectGroup_SelectedIndexChanged">
<Columns><asp:ButtonField DataTextField="group_name" CommandName="Select" CausesValidation="false" /></Columns>
</asp:GridView>
</asp:View>
</asp:MultiView>
<asp:Literal ID="BT_GROUPS_RIGHTPANE_SEARCHTITLE" runat="server" />
<asp:LinkButton ID="LinkButtonSearchGroupView" runat="server" CausesValidation="false" OnClick="LinkButtonSearchGroupView_Click"><asp:Literal ID="BT_GROUPS_RIGHTPANE_SEARCHTABLINK" runat="server" /></asp:LinkButton>
<asp:LinkButton ID="LinkButtonListGroups" runat="server" CausesValidation="false" OnClick="LinkButtonListGroups_Click"><asp:Literal ID="BT_GROUPS_RIGHTPANE_LISTGROUPSTABLINK" runat="server" /></asp:LinkButton>
<asp:MultiView ID="MultiViewGroupSearchTab" runat="server" ActiveViewIndex="0" OnActiveViewChanged="MultiViewGroupSearchTab_ActiveViewChanged">
<asp:View ID="ViewSearchGroups" runat="server" OnActivate="ViewSearchGroups_Activate">
<asp:TextBox ID="TextBoxSearchString" runat="server" />
<asp:CheckBox ID="CheckBoxSearchPubli" runat="server" Text="Public groups only" />
<asp:Button ID="ButtonSearch" runat="server" CausesValidation="false" OnClick="ButtonSearch_Click" />
<asp:Label ID="LabelSearchResult" runat="server" />
<asp:GridView ID="GridViewSearchResult" runat="server" AutoGenerateColumns="false" AllowPaging="true" DataKeyNames="group_id,group_name" OnSelectedIndexChanging="GridViewUniversal_SelectedIndexChanging" OnSelectedIndexChanged="GridViewSelectGroup_SelectedIndexChanged" OnPageIndexChanging="GridViewSelectView_PageIndexChanging">
<Columns><asp:ButtonField DataTextField="group_name" CommandName="Select" CausesValidation="false" /></Columns>
</asp:GridView>
</asp:View>
<asp:View ID="ViewListGroups" runat="server">
<asp:GridView ID="GridViewListGroups" runat="server" AutoGenerateColumns="false" AllowPaging="true" DataKeyNames="group_id,group_name" OnSelectedIndexChanging="GridViewUniversal_SelectedIndexChanging" OnSelectedIndexChanged="GridViewSelectGroup_SelectedIndexChanged" OnPageIndexChanging="GridViewSelectView_PageIndexChanging">
<Columns><asp:ButtonField DataTextField="group_name" CommandName="Select" CausesValidation="false" /></Columns>
</asp:GridView>
</asp:View>
</asp:MultiView>
<asp:Literal ID="BT_GROUPS_RIGHTPANE_CREATEGROUPTITLE" runat="server" />
<asp:TextBox ID="TextBoxGroupName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorGroupName" runat="server" ControlToValidate="TextBoxGroupName" ValidationGroup="CreateGroup" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorGroupName" runat="server" ValidationExpression=".{1,255}" ControlToValidate="TextBoxGroupName" ValidationGroup="CreateGroup" />
<asp:TextBox ID="TextBoxDescription" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorGroupDescription" runat="server" ValidationExpression="[\s\S]*" ControlToValidate="TextBoxDescription" ValidationGroup="CreateGroup" />
<asp:RadioButton ID="RadioButtonPublic" runat="server" Text="Public group" GroupName="GroupVisibility" Checked="true" />
<asp:RadioButton ID="RadioButtonPrivate" runat="server" Text="Private group" GroupName="GroupVisibility" />
<asp:Button ID="ButtonCreateGroup" runat="server" ValidationGroup="CreateGroup" OnClick="ButtonCreateGroup_Click" />
<asp:Label ID="LabelErrorMessage" runat="server" />
</asp:Content>
