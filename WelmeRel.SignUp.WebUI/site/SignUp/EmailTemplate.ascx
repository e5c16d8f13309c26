<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SignUp.WebUI.EmailTemplate" %>
<asp:TextBox ID="TextBoxSenderAddress" runat="server" />
<asp:TextBox ID="TextBoxSubject" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="Buttonsave_Click" Text="Save" />
<asp:Label ID="LabelMessage" runat="server" />
