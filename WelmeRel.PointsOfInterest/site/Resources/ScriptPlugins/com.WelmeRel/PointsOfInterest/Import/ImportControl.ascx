<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.PointsOfInterest.Import.ImportControl" %>
<asp:FileUpload ID="fuFile" runat="server" />
<asp:DropDownList ID="ddlCategory" runat="server" />
<asp:TextBox ID="tbNewCategory" runat="server" />
<asp:Button ID="btnImport" runat="server" OnClick="btnImport_Click" Text="Import" />
