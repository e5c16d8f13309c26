<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.TemplateDeviceDefinition" %>
<asp:Panel ID="ErrorMessagePanel" runat="server" Visible="false"><asp:Label ID="ErrorLabel" runat="server" /></asp:Panel>
<asp:Panel ID="StatusMessagePanel" runat="server" Visible="false"><asp:Label ID="SuccessLabel" runat="server" /></asp:Panel>
<asp:Panel ID="pnlHeader" runat="server">
Device type <asp:DropDownList ID="ddlDeviceType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDeviceType_SelectedIndexChanged" />
Definition <asp:DropDownList ID="ddlDeviceDefinition" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlDeviceDefinition_SelectedIndexChanged" />
<asp:Button ID="btnNew" runat="server" Text="New" OnClick="btnNew_Click" />
<asp:Button ID="btnDisplayImportPanel" runat="server" Text="Import" OnClick="btnDisplayImportPanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlDetails" runat="server" Visible="false">
Name <asp:TextBox ID="tbName" runat="server" />
Description <asp:TextBox ID="tbDescription" runat="server" />
Track filter <asp:DropDownList ID="ddlTrackFilterSettings" runat="server" />
<asp:CheckBox ID="cbUpgradable" runat="server" Text="Upgradable" />
<asp:CheckBoxList ID="cblCommands" runat="server" />
<asp:PlaceHolder ID="phMetaFields" runat="server">
<asp:Repeater ID="rptMetaFields" runat="server" OnItemDataBound="rptMetaFields_ItemDataBound">
<ItemTemplate>
<asp:Literal ID="ltrMfName" runat="server" /> <asp:Literal ID="ltrMfType" runat="server" />
<asp:TextBox ID="tbMfValue" runat="server" /><asp:CheckBox ID="cbMfValue" runat="server" />
</ItemTemplate>
</asp:Repeater>
</asp:PlaceHolder>
<asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnExport" runat="server" Text="Export" OnClick="btnExport_Click" />
<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
<asp:Button ID="btnDeleteYes" runat="server" Text="Yes" Visible="false" />
<asp:Button ID="btnDeleteNo" runat="server" Text="No" Visible="false" />
<asp:Button ID="btnDisplayMsgFieldDictPanel" runat="server" Text="Field dictionary" OnClick="btnDisplayMsgFieldDictPanel_Click" />
<asp:Button ID="btnDisplayDevicePanel" runat="server" Text="Devices" OnClick="btnDisplayDevicePanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlMsgFieldDict" runat="server" Visible="false">
<asp:Repeater ID="rptMsgFieldDict" runat="server" OnItemDataBound="rptMsgFieldDict_ItemDataBound">
<ItemTemplate>
<asp:CheckBox ID="cbEnabled" runat="server" />
<asp:Literal ID="ltrInput" runat="server" /> <asp:Literal ID="ltrType" runat="server" />
<asp:DropDownList ID="ddlOutput" runat="server" />
<asp:TextBox ID="tbMultiplicator" runat="server" />
<asp:TextBox ID="tbConstant" runat="server" />
<asp:HiddenField ID="hfSaveChangesOnly" runat="server" />
</ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="rptMsgFieldDictScript" runat="server" OnItemDataBound="rptMsgFieldDictScript_ItemDataBound" OnItemCommand="rptMsgFieldDictScript_ItemCommand">
<ItemTemplate>
<asp:DropDownList ID="ddlOutputScript" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlOutputScript_SelectedIndexChanged" />
<asp:Literal ID="ltrTypeScript" runat="server" />
<asp:TextBox ID="tbScript" runat="server" TextMode="MultiLine" />
<asp:Literal ID="ltrUnitScript" runat="server" />
<asp:LinkButton runat="server" CommandName="Remove" CommandArgument='<%# Eval("Index") %>' Text="Remove" />
</ItemTemplate>
<FooterTemplate><asp:LinkButton runat="server" CommandName="Add" Text="Add script" /></FooterTemplate>
</asp:Repeater>
<div id="TypesDefinitionType" runat="server">Trip definition <asp:DropDownList ID="ddlTripDefinitionType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rptMsgFieldDictTripDefinitionType_SelectedIndexChanged" /></div>
<div id="MinimumIdleTime" runat="server">Minimum idle time <asp:TextBox ID="tbMinimumIdleTime" runat="server" /></div>
<div id="TypesDefinitionTypeValue" runat="server"><asp:DropDownList ID="ddlTripDefinitionTypeValue" runat="server" /></div>
<asp:Button ID="btnRefreshTrack" runat="server" Text="Refresh" OnClick="btnRefreshTrack_Click" />
<asp:CheckBox ID="cbExtendedIdle" runat="server" Text="Extended idle" />
<asp:Button ID="btnSaveMapper" runat="server" Text="Save" OnClick="btnSave_Click" />
<asp:Button ID="btnDisplayDetailsPanel" runat="server" Text="Details" OnClick="btnDisplayDetailsPanel_Click" />
<asp:Button ID="btnInitCopy" runat="server" Text="Copy to applications" OnClick="btnInitCopy_Click" />
<asp:Button ID="btnDisplayImportFromAppPanel" runat="server" Text="Import from application" OnClick="btnDisplayImportFromAppPanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlImport" runat="server" Visible="false">
<asp:FileUpload ID="fuImport" runat="server" />
<asp:RequiredFieldValidator ID="ImportFileValidator" runat="server" ControlToValidate="fuImport" ValidationGroup="Import" ErrorMessage="Select a file" />
<asp:Button ID="btnImport" runat="server" Text="Import" OnClick="btnImport_Click" ValidationGroup="Import" />
<asp:Button ID="btnHideImportPanel" runat="server" Text="Cancel" OnClick="btnHideImportPanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlCopy" runat="server" Visible="false">
<asp:Panel ID="pnlToggler" runat="server"><asp:CheckBoxList ID="cblDeviceMappers" runat="server" DataTextField="Name" DataValueField="MessageFieldDictID" /></asp:Panel>
<asp:Label ID="lblDeviceMappersEmpty" runat="server" Text="No application uses this definition." Visible="false" />
<asp:Button ID="btnDoCopy" runat="server" Text="Copy" OnClick="btnDoCopy_Click" />
<asp:Button ID="btnCancelCopy" runat="server" Text="Cancel" OnClick="btnCancelCopy_Click" />
</asp:Panel>
<asp:Panel ID="pnlImportFromApp" runat="server" Visible="false">
<asp:DropDownList ID="ddlImportFromAppApplications" runat="server" DataTextField="Name" DataValueField="ID" AutoPostBack="true" OnSelectedIndexChanged="ddlImportFromAppApplications_SelectedIndexChanged" />
<asp:DropDownList ID="ddlImportFromAppDeviceMappers" runat="server" DataTextField="Name" DataValueField="MessageFieldDictID" />
<asp:Button ID="btnImportFromApp" runat="server" Text="Import" OnClick="btnImportFromApp_Click" />
<asp:Button ID="btnHideImportFromAppPanel" runat="server" Text="Cancel" OnClick="btnDisplayMsgFieldDictPanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlDevices" runat="server" Visible="false">
<asp:GridView ID="gvDevices" runat="server" AutoGenerateColumns="false" OnRowDataBound="gvDevices_RowDataBound">
<Columns>
<asp:TemplateField HeaderText="Name" />
<asp:TemplateField HeaderText="IMEI" />
<asp:TemplateField HeaderText="MSISDN" />
<asp:TemplateField HeaderText="Username" />
<asp:TemplateField HeaderText="Owner" />
<asp:TemplateField HeaderText="Applications" />
</Columns>
</asp:GridView>
<asp:Button ID="btnHideDevicePanel" runat="server" Text="Back" OnClick="btnHideDevicePanel_Click" />
</asp:Panel>
<asp:Panel ID="pnlSelectDevice" runat="server" Visible="false">
<asp:DropDownList ID="DeviceSelector" runat="server" />
<asp:Button ID="btnApplyDeviceOverwrite" runat="server" Text="Apply" OnClick="btnApplyDeviceOverwrite_Click" />
<asp:Button ID="btnCancelDeviceOverwrite" runat="server" Text="Cancel" OnClick="btnCancelDeviceOverwrite_Click" />
</asp:Panel>
