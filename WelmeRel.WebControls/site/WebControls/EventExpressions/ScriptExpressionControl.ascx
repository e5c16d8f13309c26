<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventExpressions.ScriptExpressionControl" %>
<asp:TextBox ID="TextBoxScript" runat="server" TextMode="MultiLine" OnTextChanged="TextBoxScript_TextChanged" />
<asp:Button ID="ButtonEditScript" runat="server" />
<asp:HiddenField ID="HiddenFieldEditorContext" runat="server" OnValueChanged="HiddenFieldEditorContext_ValueChanged" />
