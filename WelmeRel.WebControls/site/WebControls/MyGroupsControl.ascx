<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.MyGroupsControl" %>
<asp:Repeater ID="RepeaterGrouping" runat="server" OnItemDataBound="RepeaterGrouping_ItemDataBound">
<ItemTemplate>
<asp:Label ID="LabelAdminRightName" runat="server" />
<asp:DataList ID="DataListSubsection" runat="server" OnItemCommand="DataListSubsection_OnItemCommand" OnItemDataBound="RepeaterSubsection_ItemDataBound">
<ItemTemplate><asp:LinkButton runat="server" CommandName="Select" CommandArgument='<%# Eval("group_id") %>' Text='<%# Eval("group_name") %>' CausesValidation="false" /><asp:PlaceHolder ID="PlaceHolderHasProspects" runat="server" Visible="false">*</asp:PlaceHolder></ItemTemplate>
</asp:DataList>
</ItemTemplate>
</asp:Repeater>
