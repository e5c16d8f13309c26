<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.PeriodParameterInstanceControl" %>
<asp:MultiView ID="MultiViewParameterDisplayMode" runat="server">
<asp:View ID="ViewSelect" runat="server">
<asp:Label ID="LabelName" runat="server" />
<asp:Label ID="LabelFriendlyName" runat="server" />
<asp:DropDownList ID="DropDownListParamValues" runat="server" OnSelectedIndexChanged="DropDownListParamValues_SelectedValueChanged" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListPeriodValues" runat="server" />
<asp:PlaceHolder ID="PlaceHolderCustom" runat="server"></asp:PlaceHolder>
<asp:HiddenField ID="HiddenFieldStartUTCYear" runat="server" />
<asp:HiddenField ID="HiddenFieldStartUTCMonth" runat="server" />
<asp:HiddenField ID="HiddenFieldStartUTCDate" runat="server" />
<asp:HiddenField ID="HiddenFieldStartUTCHours" runat="server" />
<asp:HiddenField ID="HiddenFieldStartUTCMinutes" runat="server" />
<asp:HiddenField ID="HiddenFieldStartUTCSeconds" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCYear" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCMonth" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCDate" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCHours" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCMinutes" runat="server" />
<asp:HiddenField ID="HiddenFieldEndUTCSeconds" runat="server" />
<asp:Button ID="ButtonPeriodPrev" runat="server" Text="Previous" OnClick="ButtonPeriodPaging_Click" />
<asp:Button ID="ButtonPeriodNext" runat="server" Text="Next" OnClick="ButtonPeriodPaging_Click" />
<asp:CheckBox ID="CheckBoxVisibility" runat="server" OnCheckedChanged="CheckBoxVisibility_CheckedChanged" AutoPostBack="true" />
<asp:PlaceHolder ID="PlaceHolderEdit" runat="server">
<asp:Button ID="ButtonEdit" runat="server" Text="Edit" OnClick="ButtonEdit_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
</asp:PlaceHolder>
</asp:View>
<asp:View ID="ViewEdit" runat="server">
<asp:TextBox ID="TextBoxParamName" runat="server" />
</asp:View>
</asp:MultiView>
