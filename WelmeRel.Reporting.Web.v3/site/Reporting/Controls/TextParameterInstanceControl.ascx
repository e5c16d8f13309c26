<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.TextParameterInstanceControl" %>
<asp:MultiView ID="MultiViewParameterDisplayMode" runat="server">
<asp:View ID="ViewSelect" runat="server">
<asp:Label ID="LabelName" runat="server" />
<asp:Label ID="LabelFriendlyName" runat="server" />
<asp:TextBox ID="TextBoxValue" runat="server" OnTextChanged="TextBoxValue_TextChanged" AutoPostBack="true" />
<asp:CheckBox ID="CheckBoxVisibility" runat="server" OnCheckedChanged="CheckBoxVisibility_CheckedChanged" AutoPostBack="true" />
<asp:PlaceHolder ID="PlaceHolderEdit" runat="server">
<asp:Button ID="ButtonEdit" runat="server" Text="Edit" OnClick="ButtonEdit_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
</asp:PlaceHolder>
</asp:View>
<asp:View ID="ViewEdit" runat="server">
<asp:TextBox ID="TextBoxParamName" runat="server" />
<asp:TextBox ID="TextBoxDefaultValue" runat="server" />
</asp:View>
</asp:MultiView>
