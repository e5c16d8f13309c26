<%@ Control Language="C#" AutoEventWireup="true" Inherits="LicenseControl" %>
<%@ Register TagPrefix="uc" TagName="SiteSettingsListByNamespaceControl" Src="~/WebControls/SiteSettingsListByNamespaceControl.ascx" %>
<asp:Label ID="lbSupportExpirationNotification" runat="server" Visible="false" />
Licensed users <asp:Label ID="lbMax" runat="server" />
Users that require a licence <asp:Label ID="lblCurrLicenseedUsers" runat="server" />
Licence file <input type="file" id="filMyFile" runat="server" />
<asp:Button ID="cmdSend" runat="server" Text="Add licence" OnClick="cmdSend_Click" />
<asp:Label ID="lbStatusOK" runat="server" />
<asp:Label ID="lbStatusFail" runat="server" />
<asp:PlaceHolder ID="phSupportInformation" runat="server" Visible="false">
Update &amp; Support expires <asp:Label ID="lbSupportExpiration" runat="server" /> <asp:Label ID="lbSupportExpirationDaysLeft" runat="server" />
<asp:LinkButton ID="lnkPurchase" runat="server" Text="Purchase" Visible="false" />
<asp:Button ID="btnCreditDetails" runat="server" Text="Details" OnClick="BtnCreditDetails_Click" />
<asp:Repeater ID="repeaterCreditInfo" runat="server" Visible="false">
<ItemTemplate><%# FormatDate((DateTime)Eval("PurchaseDate")) %> <%# Eval("LicensedUsers") %> <%# FormatDate((DateTime)Eval("StartDate")) %> <%# FormatDate((DateTime)Eval("ExpirationDate")) %> <%# Eval("Credits") %></ItemTemplate>
</asp:Repeater>
<asp:PlaceHolder ID="phQuote" runat="server" Visible="false">
Sender address <asp:TextBox ID="tbSenderAddress" runat="server" />
Note <asp:TextBox ID="tbNote" runat="server" TextMode="MultiLine" />
<asp:Button ID="btnRequestQuote" runat="server" Text="Request quote" OnClick="BtnRequestQuote_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="phQuoteFailback" runat="server" Visible="false">
To <asp:TextBox ID="tbInvoiceToAddress" runat="server" />
Subject <asp:TextBox ID="tbInvoiceSubject" runat="server" />
Message <asp:TextBox ID="tbInvoiceMessage" runat="server" TextMode="MultiLine" />
</asp:PlaceHolder>
</asp:PlaceHolder>
<asp:Label ID="lbSupportFail" runat="server" />
<asp:Label ID="lbSupportMessage" runat="server" />
<uc:SiteSettingsListByNamespaceControl ID="ApiKey" runat="server" Namespace="Services Account" />
