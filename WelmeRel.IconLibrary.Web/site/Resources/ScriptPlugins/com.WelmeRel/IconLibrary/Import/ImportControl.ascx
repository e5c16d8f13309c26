<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.IconLibrary.Import.ImportControl" %>
<asp:Label ID="categoryName" runat="server" />
<asp:FileUpload ID="fuFile" runat="server" />
<asp:Button ID="btnImport" runat="server" OnClick="btnImport_Click" Text="Import" />
<asp:Label ID="iconGUIDLabel" runat="server" />
<asp:Label ID="iconFileLabel" runat="server" />
