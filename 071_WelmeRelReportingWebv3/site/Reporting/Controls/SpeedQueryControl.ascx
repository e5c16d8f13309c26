<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.SpeedQueryControl" %>
<asp:Panel ID="PanelErrorMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelError" runat="server" />
<asp:Panel ID="PanelStatusMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelSuccess" runat="server" />
<asp:Panel ID="PanelWarningMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelWarning" runat="server" />
<asp:Panel ID="PanelForceSave" runat="server"></asp:Panel>
<asp:Button ID="ButtonForceSave" runat="server" OnClick="ButtonForceSave_Clicked" />
<asp:MultiView ID="MultiView" runat="server">
<asp:View ID="ViewListQueries" runat="server">
<asp:GridView ID="GridViewSpeedQueries" runat="server" OnRowCommand="GridViewSpeedQueries_Command" />
<asp:Panel ID="ButtonBoxPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonNew" runat="server" OnClick="ButtonNew_Clicked" />
</asp:View>
<asp:View ID="ViewEditQuery" runat="server">
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:DropDownList ID="DropDownType" runat="server" />
<asp:RadioButtonList ID="RadioButtonListSqlDialects" runat="server" OnSelectedIndexChanged="RadioButtonListSqlDialects_SelectedIndexChanged" />
<asp:TextBox ID="TextBoxMySQL" runat="server" />
<asp:TextBox ID="TextBoxTSQL" runat="server" />
<asp:Button ID="ButtonBack" runat="server" OnClick="ButtonBack_Clicked" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Clicked" />
<asp:Button ID="ButtonExport" runat="server" OnClick="ButtonExport_Clicked" />
<asp:DropDownList ID="DropDownListDebugApplications" runat="server" OnSelectedIndexChanged="DropDownListDebugApplications_Changed" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListDebugUsers" runat="server" />
<asp:DropDownList ID="DropDownListDebugDate" runat="server" />
<asp:Button ID="ButtonTest" runat="server" OnClick="ButtonTest_Clicked" />
<asp:GridView ID="GridViewPreview" runat="server" />
</asp:View>
</asp:MultiView>
