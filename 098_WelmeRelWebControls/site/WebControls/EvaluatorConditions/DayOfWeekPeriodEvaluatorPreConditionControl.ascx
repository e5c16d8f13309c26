<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EvaluatorConditions.DayOfWeekPeriodEvaluatorPreConditionControl" %>
<asp:RadioButton ID="RadioButtonAlwaysActive" runat="server" GroupName="Schedule" Checked="true" />
<asp:RadioButton ID="RadioButtonActiveOnCustomSchedule" runat="server" GroupName="Schedule" />
<div id="DivActiveOnCustomScedule" runat="server">
<asp:DropDownList ID="DropDownListActivateAtHours" runat="server" />
<asp:DropDownList ID="DropDownListActivateAtMinutes" runat="server" />
<asp:DropDownList ID="DropDownListInactivateAtHours" runat="server" />
<asp:DropDownList ID="DropDownListInactivateAtMinutes" runat="server" />
<div>Monday <asp:RadioButton ID="RadioButtonMondayActivateInactivateAtTime" runat="server" GroupName="Monday" /><asp:RadioButton ID="RadioButtonMondayActiveAllDay" runat="server" GroupName="Monday" Checked="true" /><asp:RadioButton ID="RadioButtonMondayInactiveAllDay" runat="server" GroupName="Monday" /></div>
<div>Tuesday <asp:RadioButton ID="RadioButtonTuesdayActivateInactivateAtTime" runat="server" GroupName="Tuesday" /><asp:RadioButton ID="RadioButtonTuesdayActiveAllDay" runat="server" GroupName="Tuesday" Checked="true" /><asp:RadioButton ID="RadioButtonTuesdayInactiveAllDay" runat="server" GroupName="Tuesday" /></div>
<div>Wednesday <asp:RadioButton ID="RadioButtonWednesdayActivateInactivateAtTime" runat="server" GroupName="Wednesday" /><asp:RadioButton ID="RadioButtonWednesdayActiveAllDay" runat="server" GroupName="Wednesday" Checked="true" /><asp:RadioButton ID="RadioButtonWednesdayInactiveAllDay" runat="server" GroupName="Wednesday" /></div>
<div>Thursday <asp:RadioButton ID="RadioButtonThursdayActivateInactivateAtTime" runat="server" GroupName="Thursday" /><asp:RadioButton ID="RadioButtonThursdayActiveAllDay" runat="server" GroupName="Thursday" Checked="true" /><asp:RadioButton ID="RadioButtonThursdayInactiveAllDay" runat="server" GroupName="Thursday" /></div>
<div>Friday <asp:RadioButton ID="RadioButtonFridayActivateInactivateAtTime" runat="server" GroupName="Friday" /><asp:RadioButton ID="RadioButtonFridayActiveAllDay" runat="server" GroupName="Friday" Checked="true" /><asp:RadioButton ID="RadioButtonFridayInactiveAllDay" runat="server" GroupName="Friday" /></div>
<div>Saturday <asp:RadioButton ID="RadioButtonSaturdayActivateInactivateAtTime" runat="server" GroupName="Saturday" /><asp:RadioButton ID="RadioButtonSaturdayActiveAllDay" runat="server" GroupName="Saturday" Checked="true" /><asp:RadioButton ID="RadioButtonSaturdayInactiveAllDay" runat="server" GroupName="Saturday" /></div>
<div>Sunday <asp:RadioButton ID="RadioButtonSundayActivateInactivateAtTime" runat="server" GroupName="Sunday" /><asp:RadioButton ID="RadioButtonSundayActiveAllDay" runat="server" GroupName="Sunday" Checked="true" /><asp:RadioButton ID="RadioButtonSundayInactiveAllDay" runat="server" GroupName="Sunday" /></div>
</div>
