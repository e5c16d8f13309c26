<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.SmsNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<div id="divTagContent" runat="server">
<asp:PlaceHolder ID="PlaceHolderNoTags" runat="server" Visible="false" />
<asp:CheckBoxList ID="CheckBoxListTags" runat="server" />
</div>
<asp:Literal ID="LiteralMessagePreview" runat="server" />
<div id="divMessageContent" runat="server">
<asp:TextBox ID="TextBoxMessage" runat="server" TextMode="MultiLine" />
<asp:DropDownList ID="DropDownListSupportedVariables" runat="server" />
</div>
<asp:DropDownList ID="DropDownListMode" runat="server">
<asp:ListItem Value="0" Text="Start" />
<asp:ListItem Value="1" Text="End" />
<asp:ListItem Value="2" Text="Both" />
</asp:DropDownList>
<asp:Label ID="LabelError" runat="server" />
