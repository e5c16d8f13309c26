<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.GeocoderErrors" %>
<div id="divSuccess" runat="server"><asp:Label ID="Label1" runat="server" Text="Saved settings successfully!" /></div>
<div id="divError" runat="server"><asp:Label ID="lblError" runat="server" /></div>
<asp:CheckBox ID="chkEnableNotification" runat="server" Text="Notify about reverse geocoding errors" AutoPostBack="true" OnCheckedChanged="chkEnableNotification_CheckedChanged" />
E-mail <asp:TextBox ID="txtEmail" runat="server" />
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="OnClick_Save" />
