<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.ChannelNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:DropDownList ID="RadioButtonListDisplayOptions" runat="server">
<asp:ListItem ID="RadioButtonReport" runat="server" />
<asp:ListItem ID="RadioButtonGUIAndReport" runat="server" />
</asp:DropDownList>
<div id="divChannelRadioButtons" runat="server">
<asp:DropDownList ID="RadioButtonListChannels" runat="server" />
</div>
<asp:Literal ID="LiteralMessagePreview" runat="server" />
<div id="divMessageContent" runat="server">
<asp:TextBox ID="TextBoxMessage" runat="server" TextMode="MultiLine" />
<asp:DropDownList ID="DropDownListSupportedVariables" runat="server" />
</div>
<asp:Label ID="LabelError" runat="server" />
