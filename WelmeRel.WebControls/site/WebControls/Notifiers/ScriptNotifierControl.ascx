<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.ScriptNotifierControl" %>
<asp:TextBox ID="TextBoxScript" runat="server" TextMode="MultiLine" />
<asp:Button ID="ButtonEditScript" runat="server" />
<asp:HiddenField ID="HiddenFieldEditorContext" runat="server" />
<asp:HiddenField ID="HiddenFieldSelectedNamespaces" runat="server" />
<div id="divNotificationFrequency" runat="server">
<asp:CheckBoxList ID="CheckBoxListTags" runat="server" />
<asp:Panel ID="PanelNotificationFrequencyButtons" runat="server" />
</div>
