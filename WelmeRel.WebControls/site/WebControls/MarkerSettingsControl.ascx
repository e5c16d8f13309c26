<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.MarkerSettingsControl" %>
<asp:GridView ID="GridViewMarkerColor" runat="server" AutoGenerateColumns="false" OnRowDataBound="GridViewMarkerColor_RowDataBound">
<Columns>
<asp:TemplateField><ItemTemplate><asp:Literal ID="LiteralRadionButton" runat="server" /><div id="DivColor" runat="server"></div></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:TextBox ID="TextBoxColor" runat="server" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" CausesValidation="false" />
<asp:Label ID="LabelError" runat="server" />
