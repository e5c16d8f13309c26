<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.DeviceVariables" %>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="StatusMsgLabel" runat="server" /></asp:Panel>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorMsgLabel" runat="server" /></asp:Panel>
<asp:Panel ID="pnlVaraibles" runat="server">
<asp:HiddenField ID="hSort" runat="server" />
<asp:Repeater ID="rptVaraibles" runat="server" OnItemCommand="rptVariables_ItemCommand" OnItemDataBound="rptVariables_ItemDataBound">
<HeaderTemplate>
<asp:LinkButton ID="lbName" runat="server" Text="Name" CommandName="Sort" CommandArgument="Name" />
<asp:LinkButton ID="lbDescription" runat="server" Text="Description" CommandName="Sort" CommandArgument="Description" />
<asp:LinkButton ID="lbType" runat="server" Text="Type" CommandName="Sort" CommandArgument="Type" />
<asp:LinkButton ID="lbUnit" runat="server" Text="Unit" CommandName="Sort" CommandArgument="Unit" />
</HeaderTemplate>
<ItemTemplate>
<asp:HiddenField ID="hID" runat="server" />
<asp:Literal ID="lName" runat="server" />
<asp:Literal ID="lDescription" runat="server" />
<asp:Literal ID="lType" runat="server" />
<asp:Literal ID="lLocKey" runat="server" />
<asp:Button ID="bLocKey" runat="server" Text="Edit unit" CommandName="EditUnit" />
<asp:DropDownList ID="ddlEditUnit" runat="server" Visible="false" AutoPostBack="true" OnSelectedIndexChanged="ddlEditUnit_SelectedIndexChanged" />
<asp:Button ID="btnRemove" runat="server" Text="Remove" />
<asp:Button ID="btnYes" runat="server" Text="Yes" CommandName="Remove" />
<asp:Button ID="btnNo" runat="server" Text="No" />
</ItemTemplate>
<FooterTemplate>
Name <asp:TextBox ID="tbName" runat="server" />
Description <asp:TextBox ID="tbDescription" runat="server" />
Type <asp:DropDownList ID="ddlType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlType_SelectedIndexChanged" />
Unit <asp:DropDownList ID="ddlLocKey" runat="server" />
<asp:Button runat="server" Text="Add" CommandName="Save" />
</FooterTemplate>
</asp:Repeater>
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" />
</asp:Panel>
<asp:Panel ID="pnlRemovingUsed" runat="server" Visible="false">
<asp:Repeater ID="rptMappers" runat="server" OnItemDataBound="rptMappers_ItemDataBound">
<ItemTemplate><asp:Literal ID="lMapper" runat="server" /></ItemTemplate>
</asp:Repeater>
<asp:Button ID="btnRemoveUsedField" runat="server" Text="Remove" OnCommand="btnRemoveUsedField_Click" />
<asp:Button ID="btnCancelUsedField" runat="server" Text="Cancel" OnClick="btnCancelUsedField_Click" />
</asp:Panel>
