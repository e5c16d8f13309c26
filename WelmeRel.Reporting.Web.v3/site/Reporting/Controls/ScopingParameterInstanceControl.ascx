<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ScopingParameterInstanceControl" %>
<asp:MultiView ID="MultiViewParameterDisplayMode" runat="server">
<asp:View ID="ViewSelect" runat="server">
<asp:Label ID="TypedParameterName" runat="server" />
<asp:Label ID="LabelFriendlyName" runat="server" />
<asp:CheckBoxList ID="CheckBoxListParamValues" runat="server" />
<input type="hidden" id="Hidden1" runat="server" />
<asp:PlaceHolder ID="PlaceHolderEdit" runat="server">
<asp:Button ID="ButtonEdit" runat="server" Text="Edit" OnClick="ButtonEdit_Click" />
<asp:Button ID="ButtonDelete" runat="server" Text="Delete" OnClick="ButtonDelete_Click" />
</asp:PlaceHolder>
</asp:View>
<asp:View ID="ViewEdit" runat="server">
<asp:DropDownList ID="DropDownListTypedParameter" runat="server" />
<asp:DropDownList ID="DropDownListQueries" runat="server" OnSelectedIndexChanged="DropDownListQueries_IndexChanged" AutoPostBack="true" />
<asp:DropDownList ID="DropDownListQueryIDField" runat="server" />
</asp:View>
</asp:MultiView>
