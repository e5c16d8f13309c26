<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Cleanup.CleanupApplication" %>
<%@ Register TagPrefix="uc" TagName="CleanupControl" Src="~/Cleanup/CleanupControl.ascx" %>
<asp:DropDownList ID="DropDownListApplication" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListApplication_SelectedIndexChanged" />
<asp:PlaceHolder ID="PlaceHolderCleanup" runat="server" Visible="false"><uc:CleanupControl ID="CleanupControl" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderButtonBox" runat="server" Visible="false"><asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" /></asp:PlaceHolder>
