<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.ViewManagerControl" %>
<asp:GridView ID="GridViewViews" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnSelectedIndexChanged="GridViewViews_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Name" />
<asp:BoundField DataField="Description" />
</Columns>
</asp:GridView>
<asp:Button ID="ButtonAddNew" runat="server" OnClick="ButtonAddNew_Clicked" CausesValidation="false" />
<asp:PlaceHolder ID="PlaceHolderViewDetails" runat="server" Visible="false">
<asp:TextBox ID="TextBoxViewName" runat="server" />
<asp:RequiredFieldValidator ID="ReqFieldName" runat="server" ControlToValidate="TextBoxViewName" />
<asp:TextBox ID="TextBoxViewDescription" runat="server" />
<asp:CheckBoxList ID="CheckBoxListStatus" runat="server">
<asp:ListItem Value="1" />
<asp:ListItem Value="2" />
<asp:ListItem Value="4" />
<asp:ListItem Value="8" />
</asp:CheckBoxList>
<asp:RadioButton ID="RadionButtonMatchAll" runat="server" GroupName="Match" />
<asp:RadioButton ID="RadionButtonMatchAny" runat="server" GroupName="Match" />
<asp:Label ID="LabelNoTags" runat="server" />
<asp:CheckBoxList ID="CheckBoxListTags" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonCancel" runat="server" OnClick="ButtonCancel_Clicked" CausesValidation="false" />
<asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Clicked" CausesValidation="false" />
</asp:PlaceHolder>
