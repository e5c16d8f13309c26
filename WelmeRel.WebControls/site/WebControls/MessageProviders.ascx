<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.MessageProviders" %>
<%@ Register TagPrefix="uc" TagName="ConfirmLinkButtonControl" Src="~/WebControls/ConfirmLinkButtonControl.ascx" %>
<asp:Label ID="LabelError" runat="server" />
<asp:DropDownList ID="DropDownListNewMessageProvider" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListNewMessageProvider_OnSelectedIndexChanged" />
<div id="DivEditMessageProvider" runat="server" style="display:none">
<asp:HiddenField ID="ActiveMessageProviderID" runat="server" />
<asp:HiddenField ID="ActiveMessageProviderTypeID" runat="server" />
<asp:Label ID="LabelEditMessageProviderHeader" runat="server" />
Name <asp:TextBox ID="TextBoxProviderName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorProviderName" runat="server" ControlToValidate="TextBoxProviderName" ValidationGroup="MessageProvider" />
Type <asp:TextBox ID="TextBoxBOType" runat="server" ReadOnly="true" />
URL <asp:TextBox ID="TextBoxProviderUrl" runat="server" />
Username <asp:TextBox ID="TextBoxProviderUsername" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorUsername" runat="server" ControlToValidate="TextBoxProviderUsername" ValidationExpression="[^_][\w_@.]{2,15}" ValidationGroup="MessageProvider" />
Password <asp:TextBox ID="TextBoxProviderPassword" runat="server" TextMode="Password" />
Confirm password <asp:TextBox ID="TextBoxProviderPasswordCompare" runat="server" TextMode="Password" />
<asp:CompareValidator ID="CompareValidatorPassword" runat="server" ControlToValidate="TextBoxProviderPasswordCompare" ControlToCompare="TextBoxProviderPassword" ValidationGroup="MessageProvider" />
Call interval <asp:TextBox ID="TextBoxProviderCallInterval" runat="server" />
<asp:CustomValidator ID="CustomValidatorCallInterval" runat="server" ControlToValidate="TextBoxProviderCallInterval" OnServerValidate="m_ValidateCallInterval" ValidationGroup="MessageProvider" />
Custom long <asp:TextBox ID="TextBoxProviderCustomLong" runat="server" />
<asp:CustomValidator ID="CustomValidatorCustomLong" runat="server" ControlToValidate="TextBoxProviderCustomLong" OnServerValidate="m_ValidateCustomLong" ValidationGroup="MessageProvider" />
Custom string <asp:TextBox ID="TextBoxProviderCustomString" runat="server" />
Call timeout <asp:TextBox ID="TextBoxProviderCallTimeout" runat="server" />
<asp:CustomValidator ID="CustomValidatorCallTimeout" runat="server" ControlToValidate="TextBoxProviderCallTimeout" OnServerValidate="m_ValidateCallTimeout" ValidationGroup="MessageProvider" />
Route label <asp:TextBox ID="TextBoxProviderRouteLabel" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorProviderRouteLabel" runat="server" ControlToValidate="TextBoxProviderRouteLabel" ValidationExpression="[A-Za-z0-9].*" ValidationGroup="MessageProvider" />
<asp:CheckBox ID="CheckBoxProviderDefaultProvider" runat="server" Text="Default provider" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="m_CancelEditMessageProvider" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="m_UpdateMessageProvider" ValidationGroup="MessageProvider" />
</div>
<asp:GridView ID="GridViewProviders" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewProviders_RowCommand" OnRowDataBound="GridViewProviders_RowDataBound">
<Columns>
<asp:TemplateField HeaderText="Name"><ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("Name") %></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Type"><ItemTemplate><%# m_ParseBOType(((Privitix.Nmea.FRROW)Container.DataItem).GetField("BoType")) %></ItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate>
<asp:LinkButton ID="StopProvider" runat="server" CommandName="Stop" Text="Stop" />
<asp:LinkButton ID="StartProvider" runat="server" CommandName="Start" Text="Start" />
<asp:LinkButton ID="EditProvider" runat="server" CommandName="EditProvider" Text="Edit" />
<uc:ConfirmLinkButtonControl ID="DeleteProvider" runat="server" />
</ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
