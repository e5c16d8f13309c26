<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.Activity" %>
<asp:Label ID="pErrorActivityViewer" runat="server" />
<asp:TextBox ID="tbStartDate" runat="server" />
<asp:TextBox ID="tbStartTime" runat="server" />
<asp:TextBox ID="tbEndDate" runat="server" />
<asp:TextBox ID="tbEndTime" runat="server" />
<asp:Button ID="btnDateTimeHour" runat="server" OnClick="btnDateTimeHour_Click" Text="Hour" />
<asp:Button ID="btnDateTimeDay" runat="server" OnClick="btnDateTimeDay_Click" Text="Day" />
<asp:Button ID="btnDateTimeClear" runat="server" OnClick="btnDateTimeClear_Click" Text="Clear" />
<asp:DropDownList ID="ddlApplications" runat="server" />
<asp:TextBox ID="tbUsers" runat="server" />
<asp:CheckBoxList ID="cblInterfaces" runat="server" />
<asp:RadioButtonList ID="rblApplyGrouping" runat="server">
<asp:ListItem Selected="True">None</asp:ListItem>
<asp:ListItem>Group</asp:ListItem>
</asp:RadioButtonList>
<asp:CheckBoxList ID="cblGroupBy" runat="server">
<asp:ListItem>User</asp:ListItem>
<asp:ListItem>Application</asp:ListItem>
<asp:ListItem>IP</asp:ListItem>
<asp:ListItem>Interface</asp:ListItem>
</asp:CheckBoxList>
<asp:Label ID="lbMyIP" runat="server" />
<asp:CheckBox ID="cbIgnoreMyIP" runat="server" Text="Ignore my IP" />
<asp:Button ID="btnFilter" runat="server" OnClick="btnFilter_Click" Text="Filter" />
<asp:PlaceHolder ID="phResults" runat="server">
<asp:PlaceHolder ID="phCSV" runat="server"><asp:Button ID="btnCSV" runat="server" OnClick="btnCsv_Click" Text="CSV" /></asp:PlaceHolder>
<asp:PlaceHolder ID="phPageSize" runat="server">
<asp:DropDownList ID="ddlPageSize" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlPageSize_SelectedIndexChanged">
<asp:ListItem>10</asp:ListItem>
<asp:ListItem>25</asp:ListItem>
<asp:ListItem>50</asp:ListItem>
<asp:ListItem>All</asp:ListItem>
</asp:DropDownList>
</asp:PlaceHolder>
<asp:Label ID="lblDurationSum" runat="server" />
<asp:Label ID="lblResultsCount" runat="server" />
<asp:GridView ID="gvResults" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvResults_RowDataBound" OnPageIndexChanging="gvResults_PageIndexChanging">
<Columns>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="User" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Application" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="IP" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Interface" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Start" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Login" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Logout" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
<asp:TemplateField><HeaderTemplate><asp:LinkButton runat="server" Text="Duration" OnClick="gvResults_Sort" /></HeaderTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
</asp:PlaceHolder>
