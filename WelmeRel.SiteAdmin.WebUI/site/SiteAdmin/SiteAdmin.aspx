<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.SiteAdmin" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<a id="SiteAdminNewsLink" runat="server"><img id="ImgNewsEnvelope" runat="server" alt="" /></a>
<asp:LinkButton ID="LinkButtonLogOut" runat="server" Text="Log out" OnClick="LinkButtonLogOut_Click" />
<asp:DataList ID="DataListTabs" runat="server" OnItemDataBound="DataListTabs_ItemDataBound" OnSelectedIndexChanged="DataListTabs_SelectedIndexChanged">
<ItemTemplate><asp:LinkButton ID="LinkButtonTab" runat="server" CommandName="Select" /></ItemTemplate>
</asp:DataList>
<asp:DataList ID="DataListSubMenu" runat="server" OnItemDataBound="DataListSubMenu_ItemDataBound" OnSelectedIndexChanged="DataListSubMenu_SelectedIndexChanged">
<ItemTemplate><asp:LinkButton ID="LinkButtonSubMenu" runat="server" CommandName="Select" /></ItemTemplate>
</asp:DataList>
<asp:Panel ID="PanelStatus" runat="server" Visible="false"><asp:Label ID="LabelStatus" runat="server" /></asp:Panel>
<asp:PlaceHolder ID="PlaceHolderContent" runat="server" />
<asp:HiddenField ID="HiddenFieldSwitchState" runat="server" />
<asp:HiddenField ID="HiddenFieldSwithToControl" runat="server" />
<asp:HiddenField ID="HiddenFieldSwitchToPage" runat="server" />
<asp:Button ID="ButtonSwitchControl" runat="server" Text="Switch" OnClick="ButtonSwitchControl_Click" />
<asp:Button ID="ButtonSwitchPageAndControl" runat="server" Text="Switch page" OnClick="ButtonSwitchPageAndControl_Click" />
<asp:Label ID="LabelCRYear" runat="server" />
</form>
</body>
</html>
