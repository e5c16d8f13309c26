<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.ApplicationsCreate" %>
<%@ Register TagPrefix="uc" TagName="ApplicationAdministratorControl" Src="~/SiteAdmin/Controls/ApplicationAdministratorControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationPropertiesControl" Src="~/SiteAdmin/Controls/ApplicationPropertiesControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="LocalizationControl" Src="~/SiteAdmin/Controls/LocalizationControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AutoLogoutControl" Src="~/SiteAdmin/Controls/AutoLogoutControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationSummary" Src="~/SiteAdmin/Controls/ApplicationSummary.ascx" %>
<asp:Panel ID="PanelPrivilegeError" runat="server" Visible="false"><asp:Label ID="LabelErrorText" runat="server" /></asp:Panel>
<asp:PlaceHolder ID="PlaceHolderApplicationsCreate" runat="server" Visible="false">
<asp:Wizard ID="WizardCreateApplication" runat="server" DisplaySideBar="false" DisplayCancelButton="true" OnActiveStepChanged="WizardCreateApplication_ActiveStepChanged" OnPreviousButtonClick="WizardCreateApplication_PreviousButtonClick" OnNextButtonClick="WizardCreateApplication_NextButtonClick" OnCancelButtonClick="WizardCreateApplication_CancelButtonClick" OnFinishButtonClick="WizardCreateApplication_FinishButtonClick">
<WizardSteps>
<asp:WizardStep ID="Step1" runat="server" Title="Application">
<div id="PlaceHolderTemplate" runat="server">Template <asp:DropDownList ID="DropDownListTemplates" runat="server" /></div>
Name <asp:TextBox ID="TextBoxApplicationName" runat="server" />
<asp:Label ID="LabelApplicationNameError" runat="server" />
Description <asp:TextBox ID="TextBoxApplicationDescriptino" runat="server" />
</asp:WizardStep>
<asp:WizardStep ID="Step2" runat="server" Title="Administrators">
<uc:ApplicationAdministratorControl ID="ApplicationAdministrator" runat="server" />
</asp:WizardStep>
<asp:WizardStep ID="Step3" runat="server" Title="Properties" StepType="Finish">
<uc:ApplicationPropertiesControl ID="ApplicationProperties" runat="server" />
<asp:PlaceHolder ID="PlaceHolderLocalization" runat="server"><uc:LocalizationControl ID="LocalizationControl" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderAutoLogout" runat="server"><uc:AutoLogoutControl ID="AutoLogoutControl" runat="server" /></asp:PlaceHolder>
</asp:WizardStep>
<asp:WizardStep ID="StepComplete" runat="server" Title="Complete" StepType="Complete">
<uc:ApplicationSummary ID="ApplicationSummary" runat="server" />
<asp:LinkButton ID="LinkButtonGoToApp" runat="server" Text="Go to the application" OnCommand="LinkButtonGoToApp_Command" />
</asp:WizardStep>
<asp:WizardStep ID="StepPermanentError" runat="server" Title="Error" StepType="Complete">
<asp:Label ID="LabelPermanentError" runat="server" />
</asp:WizardStep>
</WizardSteps>
</asp:Wizard>
</asp:PlaceHolder>
