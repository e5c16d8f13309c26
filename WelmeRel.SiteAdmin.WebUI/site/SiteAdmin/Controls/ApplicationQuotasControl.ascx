<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationQuotasControl" %>
<asp:Image ID="QuotasErrorImage" runat="server" Visible="false" AlternateText="Error" />
<asp:CheckBox ID="cbUpdateMaxEmail" runat="server" Text="Update" Visible="false" />
Maximum e-mails <asp:TextBox ID="TextBoxMaximumEmails" runat="server" />
<asp:Label ID="LabelMaximumEmailsError" runat="server" />
<asp:CheckBox ID="cbUpdateEmailQuotaReset" runat="server" Text="Update" Visible="false" />
E-mail quota reset <asp:DropDownList ID="DropDownListEmailReset" runat="server" />
<asp:CheckBox ID="cbUpdateMaxSMS" runat="server" Text="Update" Visible="false" />
Maximum SMS <asp:TextBox ID="TextBoxMaximumSMS" runat="server" />
<asp:Label ID="LabelMaximumSMSError" runat="server" />
<asp:CheckBox ID="cbUpdateSMSQuotaReset" runat="server" Text="Update" Visible="false" />
SMS quota reset <asp:DropDownList ID="DropDownListSMSReset" runat="server" />
<asp:PlaceHolder ID="PlaceHolderPluginable" runat="server" />
<asp:CheckBox ID="cbUpdateEmailTo" runat="server" Text="Update" Visible="false" />
Quota alert e-mail <asp:TextBox ID="TextBoxEmailTo" runat="server" />
<asp:Label ID="LabelEmailToError" runat="server" />
