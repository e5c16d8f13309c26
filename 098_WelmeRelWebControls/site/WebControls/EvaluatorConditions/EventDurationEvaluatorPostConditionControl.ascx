<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EvaluatorConditions.EventDurationEvaluatorPostConditionControl" %>
<asp:RadioButton ID="RadioButtonDefault" runat="server" GroupName="Duration" />
<asp:RadioButton ID="RadioButtonSpecifyDuration" runat="server" GroupName="Duration" />
<div id="DivSpecifyDuration" runat="server">
<asp:TextBox ID="TextBoxMinimumDuration" runat="server" />
<asp:CheckBox ID="CheckBoxAutoTrigger" runat="server" />
</div>
