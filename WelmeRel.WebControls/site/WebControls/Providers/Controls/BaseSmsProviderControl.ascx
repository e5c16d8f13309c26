<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.BaseSmsProviderControl" %>
<asp:HiddenField ID="HiddenFieldID" runat="server" />
<asp:HiddenField ID="HiddenFieldTypeID" runat="server" />
Name <asp:TextBox ID="TextBoxProviderName" runat="server" />
<asp:Label ID="LabelNameError" runat="server" />
Type <asp:TextBox ID="TextBoxBOType" runat="server" ReadOnly="true" />
<div id="divListenerURL" runat="server" visible="false">Listener URL <asp:TextBox ID="TextBoxListenerURL" runat="server" ReadOnly="true" /></div>
<asp:PlaceHolder ID="PlaceHolderProviderDetails" runat="server" />
<div id="divSenderID" runat="server">Sender ID <asp:TextBox ID="TextBoxSenderID" runat="server" />
<asp:Label ID="LabelSenderIDError" runat="server" /></div>
<div id="DivApplicationTags" runat="server"><asp:CheckBoxList ID="CheckBoxListApplicationTags" runat="server" /></div>
Phone numbers <asp:TextBox ID="TextBoxPhoneNumbers" runat="server" TextMode="MultiLine" />
<asp:Label ID="LabelPhoneNumbersError" runat="server" />
