<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.ApplicationsBatch" %>
<%@ Register TagPrefix="uc" TagName="ApplicationPropertiesControl" Src="~/SiteAdmin/Controls/ApplicationPropertiesControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="LocalizationControl" Src="~/SiteAdmin/Controls/LocalizationControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="AutoLogoutControl" Src="~/SiteAdmin/Controls/AutoLogoutControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ApplicationQuotasControl" Src="~/SiteAdmin/Controls/ApplicationQuotasControl.ascx" %>
<asp:PlaceHolder ID="PlaceHolderApplicationsBatch" runat="server" Visible="false">
<asp:Wizard ID="wizBatch" runat="server" DisplaySideBar="false" OnActiveStepChanged="wizBatch_ActiveStepChanged" OnPreviousButtonClick="wizBatch_PreviousButtonClick" OnNextButtonClick="wizBatch_NextButtonClick" OnFinishButtonClick="wizBatch_FinishButtonClick">
<WizardSteps>
<asp:WizardStep runat="server" Title="Operation">
<asp:RadioButtonList ID="rblOperation" runat="server">
<asp:ListItem Value="Properties">Update properties</asp:ListItem>
<asp:ListItem Value="EnableFeatures">Enable features/privileges</asp:ListItem>
<asp:ListItem Value="DisableFeatures">Disable features/privileges</asp:ListItem>
<asp:ListItem Value="Synchronize">Synchronize with a template</asp:ListItem>
</asp:RadioButtonList>
</asp:WizardStep>
<asp:WizardStep runat="server" Title="Changes">
<asp:MultiView ID="mvBatch" runat="server">
<asp:View ID="mvBatchProperties" runat="server">
<uc:ApplicationPropertiesControl ID="ApplicationProperties" runat="server" />
<uc:LocalizationControl ID="Localization" runat="server" />
<uc:AutoLogoutControl ID="AutoLogoutControl" runat="server" />
<uc:ApplicationQuotasControl ID="QuotaControl" runat="server" />
</asp:View>
<asp:View ID="mvBatchFeatures" runat="server">
<asp:Literal ID="lFeaturesHeader" runat="server" />
<asp:Repeater ID="RepeaterCore" runat="server" OnItemDataBound="Core_DataBound">
<ItemTemplate>
<asp:PlaceHolder ID="PlaceHolderCategory" runat="server">
<%# Container.DataItem %>
<asp:Repeater ID="RepeaterPrivileges" runat="server" OnItemDataBound="CorePrivileges_DataBound">
<ItemTemplate>
<li id="liPrivilege" runat="server">
<asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate>
<asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' />
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</li>
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</ItemTemplate>
</asp:Repeater>
<div id="PlaceHolderPlugins" runat="server">
<asp:Repeater ID="RepeaterPlugins" runat="server" OnItemDataBound="Plugins_DataBound">
<ItemTemplate>
<li id="liCategory" runat="server">
<asp:CheckBox ID="CheckBoxCategory" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldCategoryValue" runat="server" Value='<%# Eval("ID") %>' />
<asp:Repeater ID="RepeaterPrivileges" runat="server">
<ItemTemplate>
<li id="liPrivilege" runat="server">
<asp:CheckBox ID="CheckBoxPrivilege" runat="server" Text='<%# Eval("Name") %>' />
<asp:PlaceHolder ID="PlaceHolderObjects" runat="server" Visible="false">
<asp:Repeater ID="RepeaterObjects" runat="server">
<ItemTemplate>
<asp:CheckBox ID="CheckBoxObject" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="HiddenFieldObjectValue" runat="server" Value='<%# Eval("ID") %>' />
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
</li>
</ItemTemplate>
</asp:Repeater>
</li>
</ItemTemplate>
</asp:Repeater>
</div>
</asp:View>
<asp:View ID="mvBatchSynchronize" runat="server">
Template <asp:DropDownList ID="ddlTemplates" runat="server" />
</asp:View>
</asp:MultiView>
</asp:WizardStep>
<asp:WizardStep runat="server" Title="Applications" StepType="Finish">
<asp:Repeater ID="rApplications" runat="server">
<ItemTemplate>
<asp:CheckBox ID="cbApplication" runat="server" Text='<%# Eval("Name") %>' />
<asp:HiddenField ID="hfApplication" runat="server" Value='<%# Eval("ID") %>' />
<asp:LinkButton runat="server" Text="Changes" OnClick="rApplications_Click" />
<asp:Repeater ID="rSummary" runat="server"><ItemTemplate><li><%# Container.DataItem %></li></ItemTemplate></asp:Repeater>
<li id="liEmpty" runat="server" visible="false">No changes</li>
</ItemTemplate>
</asp:Repeater>
</asp:WizardStep>
<asp:WizardStep runat="server" Title="Updating" StepType="Complete">
<asp:Button ID="ButtonIsUpdating" runat="server" Text="Done" OnClick="ButtonIsUpdating_Click" />
</asp:WizardStep>
</WizardSteps>
</asp:Wizard>
</asp:PlaceHolder>
