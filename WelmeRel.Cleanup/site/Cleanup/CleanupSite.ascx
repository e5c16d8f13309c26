<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Cleanup.CleanupSite" %>
<%@ Register TagPrefix="uc" TagName="CleanupControl" Src="~/Cleanup/CleanupControl.ascx" %>
<asp:CheckBox ID="CheckBoxEnabled" runat="server" Text="Enabled" />
<asp:DropDownList ID="DropDownListTriggerHour" runat="server" />
<asp:DropDownList ID="DropDownListTriggerMinute" runat="server" />
<asp:Label ID="LabelTimeZone" runat="server" />
<uc:CleanupControl ID="CleanupControl" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
