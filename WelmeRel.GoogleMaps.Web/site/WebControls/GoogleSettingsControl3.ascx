<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.GoogleSettingsControl3" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="LabelErrorMessage" runat="server" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="LabelStatusMessage" runat="server" /></asp:Panel>
<asp:RadioButtonList ID="RadioButtonListGoogleKeys" runat="server" AutoPostBack="true" OnSelectedIndexChanged="RadioButtonListGoogleKeys_SelectedIndexChanged">
<asp:ListItem Value="free">Free API key</asp:ListItem>
<asp:ListItem Value="premier">Premier API key</asp:ListItem>
<asp:ListItem Value="welmerel">WelmeRel OEM key</asp:ListItem>
</asp:RadioButtonList>
<asp:Panel ID="PanelFreeAPIKey" runat="server">
API key <asp:TextBox ID="TextBoxFreeKey" runat="server" />
<span id="spFreeKeyError" runat="server" visible="false"></span>
Geocoding key <asp:TextBox ID="TextBoxGeocodingKey" runat="server" />
<span id="spGeocodeKeyError" runat="server" visible="false"></span>
<asp:LinkButton ID="LinkButtonTestStandardReverseGeocode" runat="server" Text="Test" OnClick="ButtonTestStandardReverseGeocode_Click" />
</asp:Panel>
<asp:Panel ID="PanelPremierAPIKey" runat="server">
Client ID <asp:TextBox ID="TextBoxPremierClientID" runat="server" />
<span id="spPremierClientIDError" runat="server" visible="false"></span>
Private key <asp:TextBox ID="TextBoxPremierPrivateKey" runat="server" />
<span id="spPremierPrivateKeyError" runat="server" visible="false"></span>
<asp:Button ID="ButtonTestReverseGeocode" runat="server" Text="Test" OnClick="ButtonTestPremierReverseGeocode_Click" />
</asp:Panel>
<asp:Panel ID="PanelWelmeRelOEM" runat="server">
OEM key <asp:TextBox ID="TextBoxWelmeRelOEM" runat="server" />
Total requests <asp:Label ID="LabelUsageTotal" runat="server" />
Requests this period <asp:Label ID="LabelUsagePeriod" runat="server" />
Period resets <asp:Label ID="LabelIntervalReset" runat="server" />
</asp:Panel>
<asp:CheckBox ID="cbUseDituGoogle" runat="server" Text="Use ditu.google.cn" />
<asp:Button ID="ButtonSaveGoogleSettings" runat="server" Text="Save" OnClick="ButtonSaveGoogleSettings_Click" />
