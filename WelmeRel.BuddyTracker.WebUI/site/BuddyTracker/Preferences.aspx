<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="~/BuddyTracker/WelmeRelComMaster.Master" Inherits="WelmeRel.BuddyTracker.WebUI.Preferences" %>
<asp:Content ContentPlaceHolderID="ContentPlaceHolderMain" runat="server">
<input type="hidden" id="hiddZoom" runat="server" />
<input type="hidden" id="hiddMapType" runat="server" />
<asp:LinkButton ID="LinkButtonClickPosition" runat="server" Text="Click position" CausesValidation="false" OnClick="LinkButtonClickPosition_Click" />
<asp:LinkButton ID="LinkButtonChangePassword" runat="server" Text="Change password" CausesValidation="false" OnClick="LinkButtonChangePassword_Click" />
<asp:LinkButton ID="LinkButtonAddDevices" runat="server" Text="Add devices" CausesValidation="false" OnClick="LinkButtonAddDevice_Click" />
<asp:LinkButton ID="LinkButtonTrackSettings" runat="server" Text="Track settings" CausesValidation="false" OnClick="LinkButtonTrackSettings_Click" />
<asp:MultiView ID="MultiViewPreferencesMain" runat="server" ActiveViewIndex="0" OnActiveViewChanged="MultiViewPreferencesMain_ActiveViewChanged">
<asp:View ID="ViewClickPossition" runat="server">
<span id="lbCurrLat" runat="server"></span> <span id="lbCurrLon" runat="server"></span>
<input type="text" id="tbNewLat" runat="server" />
<asp:RequiredFieldValidator ID="ValidReqLat" runat="server" ControlToValidate="tbNewLat" ValidationGroup="ClickPosition" />
<asp:RegularExpressionValidator ID="ValidateCoordsLat" runat="server" ValidationExpression="-?\d+([.,]\d+)?" ControlToValidate="tbNewLat" ValidationGroup="ClickPosition" />
<input type="text" id="tbNewLon" runat="server" />
<asp:RequiredFieldValidator ID="ValidReqLon" runat="server" ControlToValidate="tbNewLon" ValidationGroup="ClickPosition" />
<asp:RegularExpressionValidator ID="ValidateCoordsLon" runat="server" ValidationExpression="-?\d+([.,]\d+)?" ControlToValidate="tbNewLon" ValidationGroup="ClickPosition" />
<asp:Button ID="ButtonChangeClickPosition" runat="server" ValidationGroup="ClickPosition" OnClick="ButtonChangeClickPosition_Click" />
<asp:Label ID="LabelClickPositionMessage" runat="server" />
</asp:View>
<asp:View ID="ViewChangePassword" runat="server" OnActivate="ViewChangePassword_Activate">
<asp:TextBox ID="TextBoxOldPassword" runat="server" TextMode="Password" />
<asp:TextBox ID="TextBoxNewPassword1" runat="server" TextMode="Password" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorPassword" runat="server" ControlToValidate="TextBoxNewPassword1" ValidationGroup="Password" />
<asp:RegularExpressionValidator ID="RegExpValPassword" runat="server" ValidationExpression=".+" ControlToValidate="TextBoxNewPassword1" ValidationGroup="Password" />
<asp:TextBox ID="TextBoxNewPassword2" runat="server" TextMode="Password" />
<asp:CompareValidator ID="CompareValidator1" runat="server" ControlToValidate="TextBoxNewPassword2" ControlToCompare="TextBoxNewPassword1" ValidationGroup="Password" />
<asp:Button ID="ButtonChangePassword" runat="server" ValidationGroup="Password" OnClick="ButtonChangePassword_Click" />
<asp:Label ID="LabelMessage" runat="server" />
<asp:Label ID="LabelErrorMessage" runat="server" />
<asp:TextBox ID="TextBoxEmailAddress" runat="server" />
<asp:RegularExpressionValidator ID="EmailValidator" runat="server" ValidationExpression="\S+@\S+\.\S+" ControlToValidate="TextBoxEmailAddress" ValidationGroup="Email" />
<asp:Button ID="ButtonSaveUserInfo" runat="server" ValidationGroup="Email" OnClick="ButtonSaveUserInfo_Click" />
<asp:Label ID="LabelChangeEmailMessage" runat="server" />
</asp:View>
<asp:View ID="ViewDevices" runat="server" OnActivate="ViewDevice_Activate">
<%= getServerAddress %>:<%= getServicePort %>
<asp:TextBox ID="tbIMEINr" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidatorDevIMEI" runat="server" ControlToValidate="tbIMEINr" ValidationGroup="Device" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorDevIMEI" runat="server" ValidationExpression="\d{15}" ControlToValidate="tbIMEINr" ValidationGroup="Device" />
<asp:TextBox ID="tbDevName" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorDevName" runat="server" ValidationExpression=".{0,255}" ControlToValidate="tbDevName" ValidationGroup="Device" />
<asp:Button ID="btAddDevice" runat="server" ValidationGroup="Device" OnClick="btCreateDevice_Click" />
<asp:GridView ID="gvDevices" runat="server" AutoGenerateColumns="false" OnRowCommand="gvDevices_RowCommand">
<Columns>
<asp:BoundField DataField="device_name" />
<asp:BoundField DataField="imei" />
<asp:TemplateField><ItemTemplate><asp:LinkButton runat="server" CommandName="DeleteDevice" CommandArgument='<%# Eval("device_id") %>' Text="Delete" CausesValidation="false" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Label ID="lblErrorMessage" runat="server" />
</asp:View>
<asp:View ID="ViewTrackSettings" runat="server">
<asp:RadioButton ID="RadioButtonTr102" runat="server" Text="TR-102" GroupName="TrackDevice" />
<asp:RadioButton ID="RadioButtonGeneric" runat="server" Text="Generic" GroupName="TrackDevice" />
<asp:TextBox ID="inputtime" runat="server" />
<asp:RangeValidator ID="RangeValidatorTrackSettingsTimeFilter" runat="server" ControlToValidate="inputtime" Type="Double" MinimumValue="0" MaximumValue="1000000" ValidationGroup="TrackSettings" />
<asp:TextBox ID="inputdistance" runat="server" />
<asp:RangeValidator ID="RangeValidatorTrackSettingsDistanceFilter" runat="server" ControlToValidate="inputdistance" Type="Double" MinimumValue="0" MaximumValue="1000000" ValidationGroup="TrackSettings" />
<asp:TextBox ID="inputspeed" runat="server" />
<asp:RangeValidator ID="RangeValidatorSpeedFilter" runat="server" ControlToValidate="inputspeed" Type="Double" MinimumValue="0" MaximumValue="1000000" ValidationGroup="TrackSettings" />
<asp:TextBox ID="inputdirection" runat="server" />
<asp:RangeValidator ID="RangeValidatorDirectionFilter" runat="server" ControlToValidate="inputdirection" Type="Double" MinimumValue="0" MaximumValue="360" ValidationGroup="TrackSettings" />
<asp:TextBox ID="inputdirectiondistancethreshold" runat="server" />
<asp:RangeValidator ID="RangeValidatorDirectionThreshold" runat="server" ControlToValidate="inputdirectiondistancethreshold" Type="Double" MinimumValue="0" MaximumValue="1000000" ValidationGroup="TrackSettings" />
<asp:Button ID="ButtonTrackSettings" runat="server" ValidationGroup="TrackSettings" OnClick="ButtonTrackSettings_Click" />
<asp:Label ID="savedTrackSettingsMessage" runat="server" />
<asp:GridView ID="GridViewTrackVisibility" runat="server" AutoGenerateColumns="false" DataKeyNames="group_id" OnRowDataBound="GridViewTrackVisibility_DataBound">
<Columns>
<asp:BoundField DataField="group_name" />
<asp:TemplateField><ItemTemplate><asp:RadioButton ID="RadioButtonVisible" runat="server" Text="Visible" GroupName="TrackVisibility" /><asp:RadioButton ID="RadioButtonHidden" runat="server" Text="Hidden" GroupName="TrackVisibility" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="ImageButtonChangeTrackVisSettings" runat="server" CausesValidation="false" OnClick="ButtonChangeTrackVisSettings_Click" />
<asp:Label ID="LabelTrackVisibilityMessage" runat="server" />
<asp:Label ID="LabelTrackVisibilityErrorMessage" runat="server" />
</asp:View>
</asp:MultiView>
</asp:Content>
