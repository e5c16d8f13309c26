<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Index" %>
<%@ Register TagPrefix="uc" TagName="ApplicationAdministratorControl" Src="~/SiteAdmin/Controls/ApplicationAdministratorControl.ascx" %>
<html>
<head runat="server"><title></title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="LabelTab" runat="server" />
<asp:DataList ID="DataListSideBar" runat="server">
<ItemTemplate><%# Eval("Name") %></ItemTemplate>
</asp:DataList>
<asp:MultiView ID="MultiViewSetup" runat="server">
<asp:View ID="ViewCurrentVersionInstalledLogIn" runat="server" OnActivate="ViewCurrentVersionInstalledLogin_Activate">
<asp:PlaceHolder ID="PlaceHolderLoginControlCurrentVersionInstalled" runat="server" />
</asp:View>
<asp:View ID="ViewWelcome" runat="server" OnActivate="ViewWelcome_Activate">
<asp:Panel ID="PanelStep1" runat="server">
Welcome
<asp:Button ID="WelcomeNext" runat="server" Text="Next" OnClick="ButtonWelcomeNext_Click" />
</asp:Panel>
</asp:View>
<asp:View ID="ViewStartService" runat="server" OnActivate="ViewStartService_Activate">
<asp:Panel ID="PanelStep2" runat="server">
<asp:PlaceHolder ID="PlaceHolderServiceError" runat="server" Visible="false">Privitix NMEA Service was not started. It may need to be manually started.</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderGateApplicationNotStartedError" runat="server" Visible="false">Gate application was not started. Please run the setup wizard again later.</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderAllDbPackagesNotInstalled" runat="server" Visible="false">Gate application was started but there are still database packages available for installation.</asp:PlaceHolder>
<asp:Button ID="ButtonStartServiceNext" runat="server" Text="Next" OnClick="ButtonStartServiceNext_Click" />
</asp:Panel>
</asp:View>
<asp:View ID="ViewCreateAdmin" runat="server" OnActivate="ViewCreateAdmin_Activate">
<asp:Panel ID="PanelStep3" runat="server">
<asp:PlaceHolder ID="PlaceHolderCreateAdministator" runat="server">
<uc:ApplicationAdministratorControl ID="CreateAdministrator" runat="server" />
</asp:PlaceHolder>
<asp:Label ID="LabelCreateAdminError" runat="server" />
<asp:Button ID="ButtonCreateAdminNext" runat="server" Text="Next" OnClick="ButtonCreateAdminNext_Click" />
</asp:Panel>
</asp:View>
<asp:View ID="ViewLogin" runat="server" OnActivate="ViewLogin_Activate">
<asp:PlaceHolder ID="PlaceHolderLoginControlSetupWizard" runat="server" />
</asp:View>
<asp:View ID="ViewInstallDeployPackages" runat="server" OnActivate="ViewInstallDeployPackages_Activate">
<asp:PlaceHolder ID="PlaceHolderInstallDeployPackages" runat="server" />
<asp:Button ID="ButtonInstallDeployPackagesNext" runat="server" Text="Next" OnClick="ButtonInstallDeployPackagesNext_Click" />
</asp:View>
<asp:View ID="ViewFatalError" runat="server" OnActivate="ViewFatalError_Activate">
<asp:Literal ID="LiteralFatalError" runat="server" />
</asp:View>
</asp:MultiView>
<asp:Label ID="LabelCRYear" runat="server" />
</form>
</body>
</html>
