<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EvaluatorConditions.EventDurationEvaluatorPostConditionControl" %>
<asp:RadioButton ID="RadioButtonDefault" runat="server" Text="Default" GroupName="Duration" />
<asp:RadioButton ID="RadioButtonSpecifyDuration" runat="server" Text="Minimum duration" GroupName="Duration" />
<div id="DivSpecifyDuration" runat="server">
<asp:TextBox ID="TextBoxMinimumDuration" runat="server" />
<asp:CheckBox ID="CheckBoxAutoTrigger" runat="server" Text="Auto trigger" />
</div>
