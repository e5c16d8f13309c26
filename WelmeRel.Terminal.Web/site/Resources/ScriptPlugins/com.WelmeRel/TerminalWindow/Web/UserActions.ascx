<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.UserActions" %>
<asp:PlaceHolder ID="PlaceHolderApplication" runat="server">
<asp:DropDownList ID="DropDownListApplication" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListApplication_SelectedIndexChanged" />
</asp:PlaceHolder>
<asp:DropDownList ID="DropDownListUser" runat="server" />
<asp:DropDownList ID="DropDownListCategory" runat="server" />
<asp:TextBox ID="TextBoxMessage" runat="server" />
<asp:TextBox ID="TextBoxStartDate" runat="server" />
<asp:TextBox ID="TextBoxStartTime" runat="server" />
<asp:TextBox ID="TextBoxEndDate" runat="server" />
<asp:TextBox ID="TextBoxEndTime" runat="server" />
<asp:Button ID="ButtonDateTimeHour" runat="server" OnClick="ButtonDateTimeHour_Click" Text="Hour" />
<asp:Button ID="ButtonDateTimeDay" runat="server" OnClick="ButtonDateTimeDay_Click" Text="Day" />
<asp:Button ID="ButtonFilter" runat="server" OnClick="ButtonFilter_Click" Text="Filter" />
<asp:GridView ID="GridViewActions" runat="server" AutoGenerateColumns="false" AllowPaging="true" OnRowDataBound="GridViewActions_RowDataBound" OnPageIndexChanging="GridViewActions_PageIndexChanging">
<Columns>
<asp:TemplateField HeaderText="Time" />
<asp:TemplateField HeaderText="Application"><ItemTemplate><asp:LinkButton ID="LinkButtonApplication" runat="server" OnClick="LinkButtonApplication_Click" /><asp:HiddenField ID="HiddenFieldApplication" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="User"><ItemTemplate><asp:LinkButton ID="LinkButtonUser" runat="server" OnClick="LinkButtonUser_Click" /><asp:HiddenField ID="HiddenFieldUser" runat="server" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Category"><ItemTemplate><asp:LinkButton ID="LinkButtonCategory" runat="server" OnClick="LinkButtonCategory_Click" /></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Message" />
<asp:TemplateField HeaderText="Data"><ItemTemplate><asp:LinkButton ID="LinkButtonObjectData" runat="server" Text="Data" /><div id="HiddenFieldObjectData" runat="server"></div></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:PlaceHolder ID="PlaceHolderEmpty" runat="server" />
