<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.MessagingEmail" %>
<%@ Register TagPrefix="uc" TagName="EmailRoutes" Src="~/WebControls/Providers/Controls/EmailRoutes.ascx" %>
<uc:EmailRoutes ID="EmailRoutesControl" runat="server" />
<asp:PlaceHolder ID="PlaceHolderEmailLimitatitons" runat="server">
Messages allowed <asp:TextBox ID="TextBoxMessagesAllowed" runat="server" />
Alert e-mail address <asp:TextBox ID="TextBoxAlertEmailAddress" runat="server" />
<asp:Button ID="ButtonSaveMessageLimit" runat="server" Text="Save" OnClick="ButtonSaveMessageLimit_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTestSettings" runat="server">
To <asp:TextBox ID="TextBoxTestTo" runat="server" />
Subject <asp:TextBox ID="TextBoxTestSubject" runat="server" />
Message <asp:TextBox ID="TextBoxTestMessage" runat="server" TextMode="MultiLine" />
<asp:Button ID="ButtonPreview" runat="server" Text="Preview" OnClick="ButtonPreview_Click" />
<asp:Button ID="ButtonSendTestEmail" runat="server" Text="Send test e-mail" OnClick="ButtonSendTestEmail_Click" />
</asp:PlaceHolder>
