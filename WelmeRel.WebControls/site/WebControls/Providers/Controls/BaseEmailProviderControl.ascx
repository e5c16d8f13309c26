<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.BaseEmailProviderControl" %>
<asp:HiddenField ID="HiddenFieldID" runat="server" />
<asp:HiddenField ID="HiddenFieldTypeID" runat="server" />
Name <asp:TextBox ID="TextBoxProviderName" runat="server" />
<asp:Label ID="LabelNameError" runat="server" />
Type <asp:TextBox ID="TextBoxBOType" runat="server" ReadOnly="true" />
<asp:PlaceHolder ID="PlaceHolderProviderDetails" runat="server" />
<div id="DivApplicationTags" runat="server"><asp:CheckBoxList ID="CheckBoxListApplicationTags" runat="server" /></div>
E-mail address patterns <asp:TextBox ID="TextBoxEmailAddressPatterns" runat="server" TextMode="MultiLine" />
<asp:Label ID="LabelEmailAddressPatternsError" runat="server" />
