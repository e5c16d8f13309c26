<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.UserRoleTagControl" %>
<asp:Label ID="LabelUsername" runat="server" />
<asp:CheckBoxList ID="CheckBoxListRoleTags" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Click" CausesValidation="false" />
<asp:Label ID="LabelSuccess" runat="server" Visible="false" />
<asp:Label ID="LabelError" runat="server" Visible="false" />
