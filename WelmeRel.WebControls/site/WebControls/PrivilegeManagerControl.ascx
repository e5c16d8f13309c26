<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.PrivilegeManagerControl" %>
<asp:GridView ID="GridViewRoles" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnSelectedIndexChanged="GridViewTags_SelectedIndexChanged" OnRowCommand="GridViewRoles_RowCommand">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Name" />
<asp:BoundField DataField="Description" />
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonCopy" runat="server" CommandName="Copy" CommandArgument='<%# Eval("ID") %>' Text="Copy" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:PlaceHolder ID="PlaceHolderTagEdit" runat="server" Visible="false">
<asp:Label ID="LabelAction" runat="server" />
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:TextBox ID="TextBoxDescription" runat="server" />
<asp:CheckBox ID="CheckBoxAutoAlloweNewItems" runat="server" Text="Allow new items" />
<asp:CheckBoxList ID="CheckBoxListUsers" runat="server" />
<asp:Repeater ID="RepeaterCore" runat="server" OnItemDataBound="Core_DataBound">
<ItemTemplate>
<asp:PlaceHolder ID="PlaceHolderCategory" runat="server"><%# Container.DataItem %>
<asp:Repeater ID="RepeaterPrivileges" runat="server" OnItemDataBound="CorePrivileges_DataBound">
<ItemTemplate>
<li id="liPrivilege" runat="server"><asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate><asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' /><asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' /></ItemTemplate>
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
<li id="liCategory" runat="server"><asp:CheckBox ID="CheckBoxCategory" runat="server" Text='<%# Eval("Name") %>' /><asp:HiddenField ID="HiddenFieldCategoryValue" runat="server" Value='<%# Eval("ID") %>' />
<asp:Repeater ID="RepeaterPrivileges" runat="server">
<ItemTemplate>
<li id="liPrivilege" runat="server"><asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate><asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' /><asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' /></ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</li>
</ItemTemplate>
</asp:Repeater>
</li>
</ItemTemplate>
</asp:Repeater>
</div>
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonCancel" runat="server" OnClick="ButtonCancel_Clicked" />
<input type="button" id="btnDelete" runat="server" />
<asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Clicked" />
<asp:Label ID="LabelError" runat="server" />
</asp:PlaceHolder>
