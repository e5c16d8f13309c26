<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.PointsOfInterest.Controls.EventExpression.PointsOfInterestExpressionControl" %>
<asp:Label ID="LabelCategory" runat="server" />
<asp:CheckBoxList ID="CheckBoxListCategory" runat="server" />
<input type="hidden" id="hidden" runat="server" />
<asp:Label ID="LabelAction" runat="server" />
<asp:DropDownList ID="DropDownListAction" runat="server" />
<asp:Label ID="LabelTolerance" runat="server" />
<asp:TextBox ID="TextBoxTolerance" runat="server" />
<asp:Label ID="LabelToleranceUnit" runat="server" />
