<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.SmsRoutingControl" %>
<%@ Register TagPrefix="uc" TagName="SmsRoutes" Src="~/WebControls/Providers/Controls/SmsRoutes.ascx" %>
<asp:Panel ID="PanelStatus" runat="server" Visible="false"><asp:Label ID="LabelStatus" runat="server" /></asp:Panel>
<uc:SmsRoutes ID="EditProviderRules" runat="server" />
<asp:PlaceHolder ID="PlaceHolderSMSLimitatitons" runat="server">
Messages allowed <input type="text" id="txtMessagesAllowed" runat="server" />
Alert e-mail address <input type="text" id="txtAlertEmailAddress" runat="server" />
<asp:Button ID="ButtonSaveMessageLimit" runat="server" OnClick="ButtonSaveMessageLimit_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTestSMS" runat="server">
Phone number <asp:TextBox ID="TextBoxTestPhoneNumber" runat="server" />
<asp:Label ID="LabelTestPhoneNumberError" runat="server" />
Message <asp:TextBox ID="TextBoxTestMessage" runat="server" TextMode="MultiLine" />
<asp:Button ID="ButtonPreviewSelectedProvider" runat="server" OnClick="ButtonPreviewSelectedProvider_Click" />
<asp:Button ID="ButtonSendTestSMS" runat="server" OnClick="ButtonSendTestSMS_Click" />
</asp:PlaceHolder>
