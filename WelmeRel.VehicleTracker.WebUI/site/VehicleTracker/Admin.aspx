<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.VehicleTracker.WebUI.Old.Admin" MasterPageFile="~/VehicleTracker/VehicleTrackerMaster.master" %>
<%@ Register TagPrefix="uc" TagName="DeviceMappingManagerControl" Src="~/WebControls/DeviceMappingManagerControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="EventRuleSetupControl" Src="~/WebControls/EventRuleSetupControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="TagManagerControl" Src="~/WebControls/TagManagerControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ViewManagerControl" Src="~/WebControls/ViewManagerControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="PrivilegeManagerControl" Src="~/WebControls/PrivilegeManagerControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserTagControl" Src="~/WebControls/UserTagControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="UserRoleTagControl" Src="~/WebControls/UserRoleTagControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="MarkerSettingsControl" Src="~/WebControls/MarkerSettingsControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ErrorControl" Src="~/WebControls/ErrorControl.ascx" %>
<asp:Content ID="ContentMenu" ContentPlaceHolderID="ContentPlaceHolderMenu" runat="server">
<input type="hidden" id="hiddenTabState" runat="server" />
<table>
<tr id="PlaceHolderSubMenue" runat="server">
<td runat="server"></td>
<td id="SubMenueManagerUsers" runat="server"><div id="divAdminMenuUsers" runat="server"><asp:LinkButton ID="LinkButtonManageUsers" runat="server" OnClick="LinkButtonManageUsers_Click" Text="Users" CausesValidation="false" /></div></td>
<td runat="server"></td>
<td id="SubMenueManageDeviceMappers" runat="server"><div id="divAdminMenuDevFieldDictionary" runat="server"><asp:LinkButton ID="LinkButtonMenuDevFieldDictionary" runat="server" OnClick="LinkButtonMenuDevFieldDictionary_Click" Text="Device mappers" CausesValidation="false" /></div></td>
<td runat="server"></td>
<td id="SubMenueManageEventRules" runat="server"><div id="divAdminMenuChannelDictionary" runat="server"><asp:LinkButton ID="LinkButtonMenuChannelDictionary" runat="server" OnClick="LinkButtonMenuChannelDictionary_Click" Text="Event rules" CausesValidation="false" /></div></td>
<td runat="server"></td>
<td id="SubMenueManageTags" runat="server"><div id="divAdminMenuManageTags" runat="server"><asp:LinkButton ID="LinkButtonMenuManageTags" runat="server" OnClick="LinkButtonMenuManageTags_Click" Text="Tags" CausesValidation="false" /></div></td>
<td runat="server"></td>
<td id="SubMenueManagerViews" runat="server"><div id="divAdminMenuManageViews" runat="server"><asp:LinkButton ID="LinkButtonMenuManageViews" runat="server" OnClick="LinkButtonMenuManageViews_Click" Text="Views" CausesValidation="false" /></div></td>
<td runat="server"></td>
<td id="SubMenueManagePrivileges" runat="server"><div id="divAdminMenuManagePrivileges" runat="server"><asp:LinkButton ID="LinkButtonMenuManagePrivileges" runat="server" OnClick="LinkButtonMenuManagePrivileges_Click" Text="Privileges" CausesValidation="false" /></div></td>
</tr>
</table>
<asp:Label ID="LabelLogedinUser" runat="server" />
<asp:Label ID="LabelLogedinApp" runat="server" />
<asp:Label ID="LabelVersion" runat="server" />
</asp:Content>
<asp:Content ID="ContentMain" ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:MultiView ID="MultiViewMainAdminView" runat="server" ActiveViewIndex="0" OnActiveViewChanged="MultiViewMainAdminView_ActiveViewChanged">
<asp:View ID="ViewManageUsers" runat="server">
<asp:Button ID="ButtonApplyFilter" runat="server" OnClick="ButtonApplyFilter_Clicked" Text="Refresh" CausesValidation="false" />
<asp:GridView ID="GridViewManageUsers" runat="server" AutoGenerateColumns="false" DataKeyNames="Id" AllowSorting="true" AllowPaging="true" PageSize="20"
 OnRowCommand="GridViewManageUsers_RowCommand" OnRowDataBound="GridViewManageUsers_RowDataBound" OnPageIndexChanging="GridViewManageUsers_PageIndexChanged"
 OnSorting="GridViewManageUsers_Sorting" OnSelectedIndexChanged="GridViewManageUsers_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Username" SortExpression="username" />
<asp:BoundField DataField="Name" SortExpression="name" />
<asp:BoundField DataField="Surname" SortExpression="surname" />
<asp:TemplateField SortExpression="email"><ItemTemplate><%# Eval("Email") %><uc:ErrorControl ID="EmailExistsError" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField><ItemTemplate><asp:Label ID="LabelPhoneNumber" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:BoundField DataField="DriverID" SortExpression="driver_id" />
<asp:BoundField DataField="Description" SortExpression="description" />
</Columns>
</asp:GridView>
<asp:Button ID="LinkButtonAddUser" runat="server" OnClick="LinkButtonAddUser_Click" CausesValidation="false" />
<asp:PlaceHolder ID="PlaceHolderUserDetails" runat="server" Visible="false">
<asp:FormView ID="FormViewUserDetails" runat="server" DefaultMode="Edit" DataKeyNames="ID"
 OnItemCommand="FormViewUserDetails_ItemCommand" OnModeChanging="FormViewUserDetails_ModeChanging" OnItemDeleting="FormViewUserDetails_ItemDeleting"
 OnItemUpdating="FormViewUserDetails_ItemUpdating" OnItemCreated="FormViewUserDetails_OnItemCreated" OnDataBound="FormViewUserDetails_DataBound">
<EditItemTemplate>
<%# Eval("Username") %>
<asp:Label ID="LabelUsernameError" runat="server" />
<asp:TextBox ID="TextBoxUpdateName" runat="server" Text='<%# Eval("Name") %>' />
<asp:TextBox ID="TextBoxUpdateSurname" runat="server" Text='<%# Eval("Surname") %>' />
<asp:TextBox ID="TextBoxUpdateEmail" runat="server" Text='<%# Eval("Email") %>' />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorUpdateEmail" runat="server" ControlToValidate="TextBoxUpdateEmail" />
<asp:TextBox ID="TextBoxUpdatePhoneNumber" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorUpdatePhoneNumber" runat="server" ControlToValidate="TextBoxUpdatePhoneNumber" />
<asp:TextBox ID="TextBoxUpdateDriverID" runat="server" Text='<%# Eval("DriverID") %>' />
<asp:Label ID="LabelDriverIDError" runat="server" />
<input type="text" id="default_driver_search" runat="server" />
<input type="hidden" id="default_driver_value" runat="server" />
<asp:TextBox ID="TextBoxUpdateDescription" runat="server" Text='<%# Eval("Description") %>' />
<asp:Button ID="ButtonChangePassword" runat="server" CommandName="ChangePassword" Text="Password" CausesValidation="false" />
<asp:TextBox ID="TextBoxUpdatePassword" runat="server" TextMode="Password" Visible="false" />
<asp:Button ID="ButtonUpdate" runat="server" CommandName="Update" />
<asp:Button ID="ButtonDelete" runat="server" CommandName="Delete" Text="Delete" CausesValidation="false" />
<asp:Label ID="LabelUpdateUserMessage" runat="server" />
<asp:Label ID="lblErrorMessage" runat="server" />
<uc:UserRoleTagControl ID="UserRoleTagControl" runat="server" />
<uc:UserTagControl ID="UserTagControl" runat="server" />
<uc:MarkerSettingsControl ID="MarkerSettingsControl" runat="server" />
</EditItemTemplate>
</asp:FormView>
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderUserDetailsNoAccess" runat="server" Visible="false" />
</asp:View>
<asp:View ID="ViewManageDevFieldDict" runat="server">
<uc:DeviceMappingManagerControl ID="DeviceMappingManagerControl" runat="server" />
</asp:View>
<asp:View ID="ViewManageChannelDict" runat="server">
<uc:EventRuleSetupControl ID="EventRuleSetupControl" runat="server" />
</asp:View>
<asp:View ID="ViewManageTags" runat="server">
<uc:TagManagerControl ID="TagManagerControl" runat="server" />
</asp:View>
<asp:View ID="ViewManageView" runat="server">
<uc:ViewManagerControl ID="ViewManagerControl" runat="server" />
</asp:View>
<asp:View ID="ViewManagePrivilege" runat="server">
<uc:PrivilegeManagerControl ID="PrivilegeManagerControl" runat="server" />
</asp:View>
</asp:MultiView>
<asp:PlaceHolder ID="PlaceHolderWizards" runat="server" Visible="false">
<div id="divWizard" runat="server">
<asp:Label ID="LabelWizAddUserError" runat="server" />
<asp:ImageButton ID="LinkButtonCloseWizard" runat="server" OnClick="LinkButtonCloseWizard_Click" AlternateText="Close" CausesValidation="false" />
<asp:Wizard ID="WizardAddUser" runat="server" OnActiveStepChanged="WizardAddUser_ActiveStepChanged" OnNextButtonClick="WizardAddUser_NextButtonClick" OnFinishButtonClick="WizardAddUser_FinishButtonClick">
<WizardSteps>
<asp:WizardStep ID="WizardStepAddUser1" runat="server">
<asp:TextBox ID="TextBoxWizUsername" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizUsername" runat="server" ControlToValidate="TextBoxWizUsername" />
<asp:Label ID="LabelWizardUserAlreadyExists" runat="server" />
<asp:TextBox ID="TextBoxWizName" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizName" runat="server" ControlToValidate="TextBoxWizName" />
<asp:RequiredFieldValidator ID="ReqFieldValidatorWizName" runat="server" ControlToValidate="TextBoxWizName" />
<asp:TextBox ID="TextBoxWizSurname" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizaSurname" runat="server" ControlToValidate="TextBoxWizSurname" />
<asp:TextBox ID="TextBoxWizEmail" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizEmail" runat="server" ControlToValidate="TextBoxWizEmail" />
<asp:TextBox ID="TextBoxWizStep1PhoneNumber" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizPhoneNumber" runat="server" ControlToValidate="TextBoxWizStep1PhoneNumber" />
<asp:TextBox ID="TextBoxWizDriverID" runat="server" />
<asp:Label ID="LabelWizardDriverIDAlreadyExists" runat="server" />
<asp:TextBox ID="TextBoxWizDescription" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionWizDescription" runat="server" ControlToValidate="TextBoxWizDescription" />
<asp:TextBox ID="TextBoxWizPassword" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="RequiredFieldWizPassword" runat="server" ControlToValidate="TextBoxWizPassword" />
<asp:RegularExpressionValidator ID="RegularExpressionWizPassword" runat="server" ControlToValidate="TextBoxWizPassword" />
</asp:WizardStep>
<asp:WizardStep ID="WizardStepAddUser2" runat="server">
<asp:CheckBoxList ID="CheckBoxListRoleTags" runat="server" />
<asp:Label ID="LabelRoleSelectedError" runat="server" />
</asp:WizardStep>
<asp:WizardStep ID="WizardStepAddUserTags" runat="server">
<uc:UserTagControl ID="UserTagControl1" runat="server" SaveButtonVisible="false" />
</asp:WizardStep>
<asp:WizardStep ID="WizardStepAddUser3" runat="server" StepType="Finish">
<asp:FormView ID="FormViewAddUserStep3" runat="server" OnDataBound="FormViewAddUserStep3_DataBound">
<ItemTemplate>
<%# Eval("Username") %> <%# Eval("Name") %> <%# Eval("Surname") %> <%# Eval("Email") %> <%# Eval("DriverID") %>
<asp:Label ID="LabelWizStep3PhoneNumber" runat="server" />
</ItemTemplate>
</asp:FormView>
<asp:Button ID="ButtonFinishAddDevice" runat="server" OnClick="WizardAddUser_FinishButtonAddDevClick" Text="Finish and add device" />
</asp:WizardStep>
<asp:WizardStep runat="server" StepType="Complete" Title="Complete" />
</WizardSteps>
</asp:Wizard>
</div>
</asp:PlaceHolder>
</asp:Content>
