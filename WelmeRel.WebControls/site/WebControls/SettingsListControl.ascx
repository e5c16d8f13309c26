<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.SettingsListControl" %>
<asp:Literal ID="LiteralListName" runat="server" />
<asp:Repeater ID="RepeaterSettingsItems" runat="server" OnItemDataBound="RepeaterSettingsItems_DataBound">
<ItemTemplate>
<asp:Literal ID="LiteralSettingsItemLabel" runat="server" />
<asp:PlaceHolder ID="PlaceHolderTypedControl" runat="server" />
<asp:Literal ID="LiteralSettingsItemHelpNote" runat="server" />
<asp:HiddenField ID="HiddenFieldSettingsItemValueType" runat="server" />
</ItemTemplate>
</asp:Repeater>
