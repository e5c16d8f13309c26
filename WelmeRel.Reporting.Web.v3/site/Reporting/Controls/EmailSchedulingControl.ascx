<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.EmailSchedulingControl" %>
<asp:RadioButtonList ID="RadioListTriggerType" runat="server" OnSelectedIndexChanged="RadioListTriggerType_SelectedIndexChanged" />
<table><tr id="RowDayOfMonth" runat="server"><td></td></tr></table>
<asp:DropDownList ID="DropDownListDayOfMonth" runat="server" />
<table><tr id="RowWeek" runat="server"><td></td></tr></table>
<asp:CheckBoxList ID="CheckBoxListWeek" runat="server" />
<table><tr id="RowDay" runat="server"><td></td></tr></table>
<asp:CheckBoxList ID="CheckBoxListDay" runat="server" />
<asp:DropDownList ID="DropDownListTime" runat="server" />
<asp:DropDownList ID="DropDownListMinutes" runat="server" />
<asp:CheckBoxList ID="CheckBoxListRecipients" runat="server" />
<asp:DropDownList ID="DoprDownListOutput" runat="server" />
<asp:PlaceHolder ID="PlaceHolderFileNameTemplate" runat="server"></asp:PlaceHolder>
<asp:TextBox ID="TextBoxFileNameTemplate" runat="server" />
<asp:RadioButton ID="rdSendBlankYes" runat="server" />
<asp:RadioButton ID="rdSendBlankNo" runat="server" />
