<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.EmailSelfNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:CheckBox ID="EmailDriver" runat="server" Text="Driver" />
<asp:Literal ID="LiteralSubjectPreview" runat="server" />
<div id="divSubjectContent" runat="server">
<asp:TextBox ID="TextBoxSubject" runat="server" />
<asp:DropDownList ID="DropDownListSubjectVariables" runat="server" />
</div>
<asp:Literal ID="LiteralMessagePreview" runat="server" />
<div id="divMessageContent" runat="server">
<asp:TextBox ID="TextBoxMessage" runat="server" TextMode="MultiLine" />
<asp:DropDownList ID="DropDownListSupportedVariables" runat="server" />
</div>
<asp:CheckBox ID="CheckBoxIsHtml" runat="server" Text="HTML" />
<asp:DropDownList ID="DropDownListMode" runat="server">
<asp:ListItem Value="0" Text="Start" />
<asp:ListItem Value="1" Text="End" />
<asp:ListItem Value="2" Text="Both" />
</asp:DropDownList>
<asp:Label ID="LabelError" runat="server" />
