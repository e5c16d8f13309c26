<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Controls.ApplicationPropertiesControl" %>
<asp:Image ID="PropertiesErrorImage" runat="server" Visible="false" AlternateText="Error" />
<asp:CheckBox ID="cbUpdateExpire" runat="server" Text="Update" Visible="false" />
<asp:CheckBox ID="CheckBoxEnableExpire" runat="server" Text="Expires" AutoPostBack="true" OnCheckedChanged="DropDownListExpireDate_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListExpireYear" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListExpireDate_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListExpireMonth" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListExpireDate_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListExpireDay" runat="server" />
<asp:Label ID="LabelExpireError" runat="server" />
<asp:CheckBox ID="cbUpdateMaxUsers" runat="server" Text="Update" Visible="false" />
<asp:CheckBox ID="CheckBoxEnableMaxUsers" runat="server" Text="Maximum users" />
<asp:TextBox ID="TextBoxMaxUsers" runat="server" />
<asp:Label ID="LabelMaxUsersError" runat="server" />
<asp:CheckBox ID="cbUpdateLogoutURL" runat="server" Text="Update" Visible="false" />
<asp:CheckBox ID="CheckBoxEnalbeLogoutURL" runat="server" Text="Logout URL" />
<asp:TextBox ID="TextBoxLogoutURL" runat="server" />
<asp:CheckBox ID="cbPasswordExpire" runat="server" Text="Update" Visible="false" />
<asp:CheckBox ID="CheckBoxEnablePasswordExpire" runat="server" Text="Password expires after days" />
<asp:TextBox ID="TextBoxPasswordExpireDays" runat="server" />
<asp:CheckBox ID="cbLiveData" runat="server" Text="Update" Visible="false" />
Live data <asp:DropDownList ID="LiveDataOptions" runat="server" />
<asp:CheckBox ID="CheckBoxOverrideLiveData" runat="server" Text="Override the users' live data setting" />
