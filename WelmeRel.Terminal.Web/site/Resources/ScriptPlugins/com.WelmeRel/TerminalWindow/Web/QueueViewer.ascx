<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.QueueViewer" %>
<asp:Label ID="pErrorQueueViewer" runat="server" />
<asp:RadioButtonList ID="rblQueue" runat="server" AutoPostBack="true" OnSelectedIndexChanged="rblQueue_OnSelectedIndexChanged" />
<asp:TextBox ID="tbStartDate" runat="server" />
<asp:TextBox ID="tbStartTime" runat="server" />
<asp:TextBox ID="tbEndDate" runat="server" />
<asp:TextBox ID="tbEndTime" runat="server" />
<asp:Button ID="btnDateTimeHour" runat="server" OnClick="btnDateTimeHour_Click" Text="Hour" />
<asp:Button ID="btnDateTimeDay" runat="server" OnClick="btnDateTimeDay_Click" Text="Day" />
<asp:Button ID="btnDateTimeClear" runat="server" OnClick="btnDateTimeClear_Click" Text="Clear" />
<asp:CheckBoxList ID="cblStatus" runat="server" />
<asp:TextBox ID="tbFullText" runat="server" />
<div id="pnlCommand" runat="server"><asp:DropDownList ID="ddlCommand" runat="server" /></div>
<asp:Button ID="btnFilter" runat="server" OnClick="btnFilter_Click" Text="Filter" />
<asp:PlaceHolder ID="phResults" runat="server">
<asp:PlaceHolder ID="phCSV" runat="server"><asp:Button ID="btnCSV" runat="server" OnClick="btnCsv_Click" Text="CSV" /></asp:PlaceHolder>
<asp:Label ID="lblResultsCount" runat="server" />
<asp:GridView ID="gvCommandsQueue" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvCommandsQueue_RowDataBound" OnPageIndexChanging="gvCommandsQueue_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="Command" />
<asp:TemplateField HeaderText="Step" />
<asp:TemplateField HeaderText="Steps" />
<asp:TemplateField HeaderText="Status" />
<asp:TemplateField HeaderText="Device" />
<asp:TemplateField HeaderText="User" />
<asp:TemplateField HeaderText="Sender" />
<asp:TemplateField HeaderText="Delivery" />
<asp:TemplateField HeaderText="Direction" />
<asp:TemplateField HeaderText="Client time" />
<asp:TemplateField HeaderText="Queued" />
<asp:TemplateField HeaderText="Delivered" />
<asp:TemplateField HeaderText="Retries" />
<asp:TemplateField HeaderText="Abort" />
</Columns>
</asp:GridView>
<asp:GridView ID="gvSmsQueue" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="gvSmsQueue_RowDataBound" OnPageIndexChanging="gvSmsQueue_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="Address" />
<asp:TemplateField HeaderText="Message" />
<asp:TemplateField HeaderText="Device" />
<asp:TemplateField HeaderText="User" />
<asp:TemplateField HeaderText="Delivery" />
<asp:TemplateField HeaderText="Direction" />
<asp:TemplateField HeaderText="Client time" />
<asp:TemplateField HeaderText="Queued" />
<asp:TemplateField HeaderText="Delivered" />
<asp:TemplateField HeaderText="Provider" />
<asp:TemplateField HeaderText="Retries" />
<asp:TemplateField HeaderText="Abort" />
</Columns>
</asp:GridView>
</asp:PlaceHolder>
