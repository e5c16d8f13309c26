<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.Admin" %>
<%@ Register TagPrefix="su" TagName="SettingsApplicationSettings" Src="~/SignUp/SettingsApplicationSettings.ascx" %>
<%@ Register TagPrefix="su" TagName="SettingsDeviceOptions" Src="~/SignUp/SettingsDeviceOptions.ascx" %>
<%@ Register TagPrefix="su" TagName="SettingsSignUpSites" Src="~/SignUp/SettingsSignUpSites.ascx" %>
<%@ Register TagPrefix="su" TagName="FormCode" Src="~/SignUp/FormCode.ascx" %>
<%@ Register TagPrefix="su" TagName="EmailTemplate" Src="~/SignUp/EmailTemplate.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:PlaceHolder ID="PlaceHolderTabSettingsSelected" runat="server" Visible="false"><asp:LinkButton ID="LinkButtonSettingsSelected" runat="server" OnClick="LinkButtonSettings_Click" Text="Settings" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTabSettingsUnselected" runat="server"><asp:LinkButton ID="LinkButtonSettingsUnselected" runat="server" OnClick="LinkButtonSettings_Click" Text="Settings" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTabFormCodeSelected" runat="server" Visible="false"><asp:LinkButton ID="LinkButtonFormCodeSelected" runat="server" OnClick="LinkButtonFormCode_Click" Text="Form Code" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTabFormCodeUnselected" runat="server"><asp:LinkButton ID="LinkButtonFormCodeUnselectecd" runat="server" OnClick="LinkButtonFormCode_Click" Text="Form Code" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTabEmailSelected" runat="server" Visible="false"><asp:LinkButton ID="LinkButtonEmailSelected" runat="server" OnClick="LinkButtonEmail_Click" Text="E-mail" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderTabEmailUnselected" runat="server"><asp:LinkButton ID="LinkButtonEmailUnselected" runat="server" OnClick="LinkButtonEmail_Click" Text="E-mail" /></asp:PlaceHolder>
<asp:LinkButton ID="LinkButtonLogOut" runat="server" OnClick="LinkButtonLogOut_Click" Text="Log out" />
<asp:DataList ID="DataListMenu" runat="server" OnItemCommand="DataList_ItemCommand">
<ItemTemplate><asp:LinkButton runat="server" CommandName="select" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Title") %>' /></ItemTemplate>
</asp:DataList>
<asp:MultiView ID="MultiViewTabContent" runat="server" OnActiveViewChanged="MultiViewTabContent_ActiveViewChanged">
<asp:View ID="ViewSettings" runat="server">
<asp:MultiView ID="ViewSettingsSub" runat="server">
<asp:View runat="server"><su:SettingsApplicationSettings ID="ApplicationSettings" runat="server" /></asp:View>
<asp:View ID="View1" runat="server"><su:SettingsDeviceOptions ID="DeviceOptions" runat="server" /></asp:View>
<asp:View ID="View2" runat="server"><su:SettingsSignUpSites ID="SignUpSites" runat="server" /></asp:View>
</asp:MultiView>
</asp:View>
<asp:View ID="ViewCode" runat="server">
<asp:MultiView ID="ViewCodeSub" runat="server">
<asp:View runat="server"><su:FormCode ID="FormCode" runat="server" /></asp:View>
</asp:MultiView>
</asp:View>
<asp:View ID="ViewEmail" runat="server">
<asp:MultiView ID="ViewEmailSub" runat="server">
<asp:View runat="server"><su:EmailTemplate ID="EmailTemplate" runat="server" /></asp:View>
</asp:MultiView>
</asp:View>
</asp:MultiView>
<asp:Label ID="LabelErrorMessage" runat="server" />
</form>
</body>
</html>
