<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.TerminalSearch" %>
<%@ Register TagPrefix="uc" TagName="Terminal" Src="~/Resources/ScriptPlugins/com.WelmeRel/TerminalWindow/Web/Terminal.ascx" %>
<asp:Label ID="pErrorTerminalSearch" runat="server" Visible="false" />
<asp:TextBox ID="tbSearchDevice" runat="server" />
<asp:Button ID="btnSearchDevice" runat="server" OnClick="btnSearchDevice_Click" Text="Search" />
<asp:Button ID="btnListUnknownConnections" runat="server" OnClick="btnListUnknownConnections_Click" Text="Unknown connections" />
<asp:TextBox ID="tbListCurrentConnections" runat="server" />
<asp:Button ID="btnListCurrentConnections" runat="server" OnClick="btnListCurrentConnections_Click" Text="Current connections" />
<asp:PlaceHolder ID="phResults" runat="server" Visible="false">
<asp:PlaceHolder ID="phPageSize" runat="server">
<asp:DropDownList ID="ddlPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPageSize_SelectedIndexChanged">
<asp:ListItem>10</asp:ListItem>
<asp:ListItem>25</asp:ListItem>
<asp:ListItem>50</asp:ListItem>
<asp:ListItem>All</asp:ListItem>
</asp:DropDownList>
</asp:PlaceHolder>
<asp:Label ID="lblResultsCount" runat="server" />
<asp:GridView ID="gvDevices" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvDevices_RowDataBound" OnPageIndexChanging="gvDevices_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="Username" />
<asp:TemplateField HeaderText="Name" />
<asp:TemplateField HeaderText="E-mail" />
<asp:TemplateField HeaderText="IMEI" />
<asp:TemplateField HeaderText="Phone" />
<asp:TemplateField HeaderText="Definition" />
<asp:TemplateField HeaderText="Protocol" />
<asp:TemplateField HeaderText="Last position" />
<asp:TemplateField HeaderText="Applications" />
<asp:TemplateField HeaderText="Terminal" />
<asp:TemplateField HeaderText="Commands" />
<asp:TemplateField HeaderText="SMS" />
</Columns>
</asp:GridView>
<asp:GridView ID="gvUnknownConnections" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvUnknownConnections_RowDataBound" OnPageIndexChanging="gvUnknownConnections_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="ID" />
<asp:TemplateField HeaderText="Protocol" />
<asp:TemplateField HeaderText="Last used" />
<asp:TemplateField HeaderText="Terminal" />
</Columns>
</asp:GridView>
<asp:GridView ID="gvCurrentConnections" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvCurrentConnections_RowDataBound" OnPageIndexChanging="gvCurrentConnections_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="ID" />
<asp:TemplateField HeaderText="Username" />
<asp:TemplateField HeaderText="IMEI" />
<asp:TemplateField HeaderText="Phone" />
<asp:TemplateField HeaderText="Protocol" />
<asp:TemplateField HeaderText="Last used" />
<asp:TemplateField HeaderText="Terminal" />
<asp:TemplateField HeaderText="Commands" />
<asp:TemplateField HeaderText="SMS" />
</Columns>
</asp:GridView>
</asp:PlaceHolder>
<uc:Terminal ID="Terminal1" runat="server" />
