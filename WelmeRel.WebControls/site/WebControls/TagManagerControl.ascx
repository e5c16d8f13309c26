<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.TagManagerControl" %>
<asp:GridView ID="GridViewTags" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnSelectedIndexChanged="GridViewTags_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Name" />
<asp:BoundField DataField="Description" />
</Columns>
</asp:GridView>
<asp:Button ID="ButtonAddNew" runat="server" OnClick="ButtonAddNew_Clicked" CausesValidation="false" />
<asp:Label ID="LabelError" runat="server" />
<asp:PlaceHolder ID="PlaceHolderTagEdit" runat="server" Visible="false">
<asp:TextBox ID="TextBoxTagName" runat="server" />
<asp:RequiredFieldValidator ID="RequiredName" runat="server" ControlToValidate="TextBoxTagName" />
<asp:TextBox ID="TextBoxDescription" runat="server" />
<asp:CheckBoxList ID="CheckBoxListUsers" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonCancel" runat="server" OnClick="ButtonCancel_Clicked" CausesValidation="false" />
<asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Clicked" CausesValidation="false" />
</asp:PlaceHolder>
