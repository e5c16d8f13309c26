<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.SpeedQueryControl" %>
<asp:Panel ID="PanelErrorMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelError" runat="server" EnableViewState="false" />
<asp:Panel ID="PanelStatusMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelSuccess" runat="server" EnableViewState="false" />
<asp:Panel ID="PanelWarningMessage" runat="server"></asp:Panel>
<asp:Label ID="LabelWarning" runat="server" EnableViewState="false" />
<asp:Panel ID="PanelForceSave" runat="server"></asp:Panel>
<asp:Button ID="ButtonForceSave" runat="server" Text="Force save" OnClick="ButtonForceSave_Clicked" />
<asp:MultiView ID="MultiView" runat="server">
<asp:View ID="ViewListQueries" runat="server">
<asp:GridView ID="GridViewSpeedQueries" runat="server" OnRowCommand="GridViewSpeedQueries_Command" AutoGenerateColumns="false"><Columns>
<asp:TemplateField><ItemTemplate><asp:LinkButton ID="LinkButtonQuery" runat="server" CommandName="Open" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' /></ItemTemplate></asp:TemplateField>
</Columns></asp:GridView>
<asp:Panel ID="ButtonBoxPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonNew" runat="server" Text="New" OnClick="ButtonNew_Clicked" />
</asp:View>
<asp:View ID="ViewEditQuery" runat="server">
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:DropDownList ID="DropDownType" runat="server" />
<asp:RadioButtonList ID="RadioButtonListSqlDialects" runat="server" OnSelectedIndexChanged="RadioButtonListSqlDialects_SelectedIndexChanged" />
<asp:TextBox ID="TextBoxMySQL" runat="server" />
<asp:TextBox ID="TextBoxTSQL" runat="server" />
<asp:Button ID="ButtonBack" runat="server" Text="Back" OnClick="ButtonBack_Clicked" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Clicked" />
<asp:Button ID="ButtonExport" runat="server" Text="Export" OnClick="ButtonExport_Clicked" />
<asp:DropDownList ID="DropDownListDebugApplications" runat="server" OnSelectedIndexChanged="DropDownListDebugApplications_Changed" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListDebugUsers" runat="server" />
<asp:DropDownList ID="DropDownListDebugDate" runat="server" />
<asp:Button ID="ButtonTest" runat="server" Text="Test" OnClick="ButtonTest_Clicked" />
<asp:GridView ID="GridViewPreview" runat="server" AutoGenerateColumns="false" />
</asp:View>
</asp:MultiView>
