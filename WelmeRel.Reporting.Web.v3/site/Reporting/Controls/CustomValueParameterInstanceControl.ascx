<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.CustomValueParameterInstanceControl" %>
<asp:MultiView ID="MultiViewParameterDisplayMode" runat="server">
<asp:View ID="ViewSelect" runat="server">
<asp:Label ID="LabelName" runat="server" />
<asp:Label ID="LabelFriendlyName" runat="server" />
<asp:PlaceHolder ID="PlaceHolderMulti" runat="server"></asp:PlaceHolder>
<asp:CheckBoxList ID="CheckBoxListParamValues" runat="server" />
<input type="hidden" id="Hidden1" runat="server" />
<asp:PlaceHolder ID="PlaceHolderSingle" runat="server"></asp:PlaceHolder>
<asp:DropDownList ID="DropDownListParamValues" runat="server" />
<asp:CheckBox ID="CheckBoxVisibility" runat="server" OnCheckedChanged="CheckBoxVisibility_CheckedChanged" AutoPostBack="true" />
<asp:PlaceHolder ID="PlaceHolderEdit" runat="server">
<asp:Button ID="ButtonEdit" runat="server" Text="Edit" OnClick="ButtonEdit_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
</asp:PlaceHolder>
</asp:View>
<asp:View ID="ViewEdit" runat="server">
<asp:TextBox ID="TextBoxParamName" runat="server" />
<asp:CheckBox ID="CheckBoxMultiValue" runat="server" Text="Multiple values" />
<asp:GridView ID="GridViewSelectableValues" runat="server" OnRowCommand="GridViewSelectableValues_RowCommand" />
<asp:TextBox ID="TextBoxNewLabel" runat="server" />
<asp:RequiredFieldValidator ID="CustomLabelRequiredValidator" runat="server" ControlToValidate="TextBoxNewLabel" />
<asp:TextBox ID="TextBoxNewValue" runat="server" />
<asp:RequiredFieldValidator ID="CustomValueRequiredValidator" runat="server" ControlToValidate="TextBoxNewValue" />
<asp:Button ID="ButtonAddNewValue" runat="server" Text="Add" OnClick="ButtonAddNewValue_Click" />
</asp:View>
</asp:MultiView>
