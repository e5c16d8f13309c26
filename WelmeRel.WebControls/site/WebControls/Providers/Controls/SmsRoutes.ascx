<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Providers.Controls.SmsRoutes" %>
<%@ Register TagPrefix="uc" TagName="SliderButton" Src="~/WebControls/Controls/SliderButton.ascx" %>
<asp:Panel ID="PanelLegacyProviderWarning" runat="server" Visible="false"><asp:Label ID="LabelLegacyProviderName" runat="server" /> <a id="LinkWelmeRelSMS" runat="server"></a></asp:Panel>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorLabel" runat="server" /></asp:Panel>
<asp:Panel ID="PanelSelectProvider" runat="server">
<asp:DropDownList ID="DropDownListProvider" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListProvider_SelectedIndexChanged" />
</asp:Panel>
<asp:MultiView ID="MultiViewProviders" runat="server">
<asp:View ID="ViewListProviders" runat="server">
<asp:GridView ID="GridViewProviders" runat="server" AutoGenerateColumns="false" OnRowCommand="GridViewProviders_RowCommand" OnRowDataBound="GridViewProviders_RowDataBound">
<Columns>
<asp:BoundField DataField="Name" HeaderText="Name" />
<asp:TemplateField HeaderText="Type"><ItemTemplate><%# ParseBOType((string)Eval("BoType")) %></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Applications"><ItemTemplate><%# ViewApplicationTags((int[])Eval("ApplicationTags")) %></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Phone numbers"><ItemTemplate><%# ViewPhoneNumbers((string[])Eval("PhoneNumbers")) %></ItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate>
<uc:SliderButton ID="ButtonOnOff" runat="server" OnClick="ButtonOnOff_Click" />
<asp:Button ID="ButtonEdit" runat="server" CommandName="EditProvider" Text="Edit" />
<asp:Button ID="ButtonMoveUp" runat="server" CommandName="MoveUpProvider" Text="Up" />
<asp:Button ID="ButtonMoveDown" runat="server" CommandName="MoveDownProvider" Text="Down" />
</ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:View>
<asp:View ID="ViewEditProviders" runat="server">
<asp:Panel ID="PanelEditProvider" runat="server" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonCancel" runat="server" Text="Cancel" OnClick="ButtonCancel_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClientClick="__doPostBack('confirmDeleteProvider','');return false;" />
</asp:View>
</asp:MultiView>
