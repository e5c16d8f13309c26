<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.SiteAdmin.WebUI.Content.DeviceCommand" %>
<%@ Register TagPrefix="uc" TagName="ConfirmLinkButtonControl" Src="~/WebControls/ConfirmLinkButtonControl.ascx" %>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="StatusMsgLabel" runat="server" /></asp:Panel>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorMsgLabel" runat="server" /></asp:Panel>
Protocol <asp:DropDownList ID="ddProtocols" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddProtocols_SelectedIndexChanged" />
Command <asp:DropDownList ID="ddCommands" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddCommands_SelectedIndexChanged" />
<asp:Button ID="addCommandButton" runat="server" Text="New command" OnClick="AddCommandButton_Click" CausesValidation="false" />
<asp:Panel ID="NamePanel" runat="server">
Name <asp:TextBox ID="txtCommandName" runat="server" />
<asp:CustomValidator ID="CustomValidatorCommandName" runat="server" OnServerValidate="m_ValidateCommandName" />
</asp:Panel>
<asp:Panel ID="DescriptionPanel" runat="server">
Description <asp:TextBox ID="txtCommandDescription" runat="server" />
<asp:CustomValidator ID="CustomValidatorCommandDescription" runat="server" OnServerValidate="m_ValidateCommandDescription" />
</asp:Panel>
<asp:Panel ID="TemplatePanel" runat="server">
<asp:Repeater ID="RepeaterTags" runat="server" OnItemDataBound="RepeaterTags_ItemDataBound" OnItemCommand="RepeaterTags_ItemCommand">
<ItemTemplate>
<%# Eval("StepNumber") %> <%# Eval("StepDescription") %> <%# Eval("Template") %> <%# Eval("TransportOne") %> <%# Eval("TransportTwo") %>
<asp:LinkButton ID="InsertStep" runat="server" Text="Insert" CausesValidation="false" />
<asp:LinkButton ID="EditStep" runat="server" Text="Edit" CausesValidation="false" />
<asp:LinkButton ID="PreviewStep" runat="server" Text="Preview" CausesValidation="false" />
<uc:ConfirmLinkButtonControl ID="DeleteStep" runat="server" />
</ItemTemplate>
</asp:Repeater>
</asp:Panel>
<asp:Panel ID="PreviewPanel" runat="server" Visible="false"><asp:Label ID="lblTemplatePreview" runat="server" /></asp:Panel>
<asp:Panel ID="EditStepPanel" runat="server" Visible="false">
<table id="EditStepTable" runat="server">
<tr><td>Template</td><td><asp:TextBox ID="txtCommandTemplate" runat="server" /></td></tr>
<tr><td>Transport</td><td><asp:DropDownList ID="TransportOneDropDown" runat="server" /> <asp:DropDownList ID="TransportTwoDropDown" runat="server" /></td></tr>
<tr><td>Description</td><td><asp:TextBox ID="DescriptionTextBox" runat="server" /></td></tr>
</table>
<asp:Panel ID="AdvancedPanel" runat="server" Visible="false">
<asp:CheckBox ID="RegExpCheckBox" runat="server" Text="Acknowledge by regular expression" AutoPostBack="true" OnCheckedChanged="RegExpCheckBox_CheckedChanged" />
<asp:TextBox ID="RegExpTextBox" runat="server" />
<asp:CheckBoxList ID="TransportsCheckBoxList" runat="server" />
<asp:CheckBox ID="AckTimeoutCheckbox" runat="server" Text="Acknowledge timeout (seconds)" AutoPostBack="true" OnCheckedChanged="AckTimeoutCheckbox_CheckedChanged" />
<asp:TextBox ID="AckTimeoutTextBox" runat="server" />
<asp:Panel ID="AckTimeoutPanel" runat="server">
<asp:RadioButton ID="AckTimeoutRBCancelCmd" runat="server" GroupName="AckTimeout" Text="Cancel command" />
<asp:RadioButton ID="AckTimeoutRBSkipStep" runat="server" GroupName="AckTimeout" Text="Skip step" />
<asp:RadioButton ID="AckTimeoutRBRetryStep" runat="server" GroupName="AckTimeout" Text="Retry step" AutoPostBack="true" OnCheckedChanged="AckTimeoutRBRetryStep_CheckedChanged" />
<asp:TextBox ID="AckTimeoutRetryTextBox" runat="server" />
</asp:Panel>
</asp:Panel>
<asp:Button ID="HideAdvancedButton" runat="server" Text="Hide advanced" OnClick="HideAdvancedButton_Click" CausesValidation="false" />
<asp:Button ID="ShowAdvancedButton" runat="server" Text="Advanced" OnClick="ShowAdvancedButton_Click" CausesValidation="false" />
<asp:Button ID="SaveStepButton" runat="server" Text="Save step" OnClick="SaveStepButton_Click" />
<asp:Button ID="CancelStepButton" runat="server" Text="Cancel" OnClick="CancelStepButton_Click" CausesValidation="false" />
<asp:Button ID="PreviewStepButton" runat="server" Text="Preview" OnClick="PreviewStepButton_Click" />
<asp:CustomValidator ID="CustomValidatorTemplateCommand" runat="server" OnServerValidate="m_ValidateTemplateCommand" />
</asp:Panel>
<asp:Panel ID="AddStepPanel" runat="server"><asp:Button ID="AddStepButton" runat="server" Text="Add step" OnClick="AddStepButton_Click" CausesValidation="false" /></asp:Panel>
<asp:Panel ID="AliasPanel" runat="server">
<asp:CheckBox ID="AliasCheckBox" runat="server" Text="Alias of a built-in command" AutoPostBack="true" OnCheckedChanged="AliasCheckBox_CheckedChanged" />
<asp:DropDownList ID="BuiltInCommands" runat="server" />
</asp:Panel>
<asp:Panel ID="RightsPanel" runat="server">
Administrators only <asp:RadioButtonList ID="AdminRadio" runat="server"><asp:ListItem Value="Yes">Yes</asp:ListItem><asp:ListItem Value="No">No</asp:ListItem></asp:RadioButtonList>
</asp:Panel>
<asp:Panel ID="PanelQueueMode" runat="server">
Queue mode <asp:RadioButtonList ID="QueueModeRadio" runat="server"><asp:ListItem Value="Yes">Yes</asp:ListItem><asp:ListItem Value="No">No</asp:ListItem></asp:RadioButtonList>
</asp:Panel>
<asp:Panel ID="DevicesPanel" runat="server"><asp:CheckBoxList ID="DeviceTypesCheckBoxList" runat="server" /></asp:Panel>
<asp:Button ID="SaveCommandButton" runat="server" Text="Save" OnClick="SaveCommandButton_Click" />
<asp:Button ID="DeleteCommandButton" runat="server" Text="Delete" OnClick="DeleteCommandButton_Click" CausesValidation="false" />
<asp:Button ID="CopyCommandButton" runat="server" Text="Copy" OnClick="CopyCommandButton_Click" CausesValidation="false" />
<asp:PlaceHolder ID="CopyCommandPlaceHolder" runat="server" Visible="false">
Name <asp:TextBox ID="txtCopyCommandName" runat="server" />
<asp:Button ID="DoCopyCommandButton" runat="server" Text="Copy" OnClick="DoCopyCommandButton_Click" CausesValidation="false" />
<asp:Button ID="CancelCopyCommandButton" runat="server" Text="Cancel" OnClick="CancelCopyCommandButton_Click" CausesValidation="false" />
</asp:PlaceHolder>
