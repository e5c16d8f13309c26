<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.MessageListeners" %>
<asp:Label ID="LabelError" runat="server" />
<asp:GridView ID="GridViewListeners" runat="server" AutoGenerateColumns="false" OnRowEditing="GridViewListeners_RowEditing" OnRowCommand="GridViewListeners_RowCommand" OnRowDataBound="GridViewListeners_RowDataBound" OnRowCancelingEdit="GridViewListeners_RowCancelingEdit">
<Columns>
<asp:TemplateField HeaderText="Description"><ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("Description") %></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Transport"><ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("Transport") %></ItemTemplate></asp:TemplateField>
<asp:TemplateField HeaderText="Address">
<ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("ServerAddress") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxServerAddress" runat="server" Text='<%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("ServerAddress") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField HeaderText="Port">
<ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("ServerPort") %></ItemTemplate>
<EditItemTemplate><asp:TextBox ID="TextBoxServerPort" runat="server" Text='<%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("ServerPort") %>' /></EditItemTemplate>
</asp:TemplateField>
<asp:TemplateField HeaderText="Connections"><ItemTemplate><%# ((Privitix.Nmea.FRROW)Container.DataItem).GetField("Connections") %></ItemTemplate></asp:TemplateField>
<asp:TemplateField>
<ItemTemplate>
<asp:LinkButton ID="StartListener" runat="server" CommandName="Start" Text="Start" />
<asp:LinkButton ID="StopListener" runat="server" CommandName="Stop" Text="Stop" />
<asp:LinkButton ID="EditListener" runat="server" CommandName="Edit" Text="Edit" />
</ItemTemplate>
<EditItemTemplate>
<asp:LinkButton ID="StartListener" runat="server" CommandName="Start" Text="Start" />
<asp:LinkButton ID="StopListener" runat="server" CommandName="Stop" Text="Stop" />
<asp:LinkButton ID="SaveListener" runat="server" CommandName="Save" Text="Save" />
<asp:LinkButton ID="CancelListener" runat="server" CommandName="Cancel" Text="Cancel" />
</EditItemTemplate>
</asp:TemplateField>
</Columns>
</asp:GridView>
