<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationPrivilegesControl" %>
<asp:Repeater ID="RepeaterCore" runat="server" OnItemDataBound="Core_DataBound">
<ItemTemplate>
<asp:PlaceHolder ID="PlaceHolderCategory" runat="server">
<%# Container.DataItem %>
<asp:Repeater ID="RepeaterPrivileges" runat="server" OnItemDataBound="CorePrivileges_DataBound">
<ItemTemplate>
<li id="liPrivilege" runat="server">
<asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate>
<asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' />
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</li>
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</ItemTemplate>
</asp:Repeater>
<div id="PlaceHolderPlugins" runat="server">
<asp:Repeater ID="RepeaterPlugins" runat="server" OnItemDataBound="Plugins_DataBound">
<ItemTemplate>
<li id="liCategory" runat="server">
<asp:CheckBox ID="CheckBoxCategory" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldCategoryValue" runat="server" Value='<%# Eval("ID") %>' />
<asp:Repeater ID="RepeaterPrivileges" runat="server">
<ItemTemplate>
<li id="liPrivilege" runat="server">
<asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate>
<asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' />
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</li>
</ItemTemplate>
</asp:Repeater>
</li>
</ItemTemplate>
</asp:Repeater>
</div>
