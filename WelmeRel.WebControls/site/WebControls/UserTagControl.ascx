<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.UserTagControl" %>
<asp:Label ID="LabelUsername" runat="server" />
<asp:CheckBoxList ID="CheckBoxListTags" runat="server" />
<asp:TextBox ID="TextBoxTagName" runat="server" />
<asp:Button ID="ButtonAddTag" runat="server" OnClick="ButtonAddTag_Click" CausesValidation="false" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Click" CausesValidation="false" />
