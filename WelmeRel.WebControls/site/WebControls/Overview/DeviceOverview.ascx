<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Overview.DeviceOverview" %>
<asp:Repeater ID="deviceRepeater" runat="server" OnItemDataBound="DeviceRepeater_ItemDataBound">
<ItemTemplate>
<%# Eval("TypeName") %> <%# Eval("DeviceIdentifierLabel") %> <%# Eval("IMEI") %> <%# Eval("PhoneNumber") %> <%# Eval("MapperName") %> <%# Eval("TripDefinition") %> <%# Eval("TrackFilterSettingsName") %> <%# Eval("Odometer") %>
<asp:Repeater ID="fieldRepeater" runat="server"><ItemTemplate><%# Eval("OutMessageField.Name") %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="commandRepeater" runat="server"><ItemTemplate><%# Container.DataItem %> </ItemTemplate></asp:Repeater>
<asp:Repeater ID="oneWireMappingsRepeater" runat="server" Visible="false"><ItemTemplate><%# Eval("VariableName") %> <%# Eval("OneWireID") %> </ItemTemplate></asp:Repeater>
</ItemTemplate>
</asp:Repeater>
