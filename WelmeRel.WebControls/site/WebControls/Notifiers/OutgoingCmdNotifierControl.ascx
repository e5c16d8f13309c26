<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Notifiers.OutgoingCmdNotifierControl" %>
<asp:Label ID="LabelNotifierType" runat="server" />
<asp:DropDownList ID="DropDownListRecipiantType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListRecipiantType_SelectedIndexChanged">
<asp:ListItem Value="DEVICE" />
<asp:ListItem Value="PING_BACK" />
<asp:ListItem Value="EXT_SERVER" />
</asp:DropDownList>
<asp:PlaceHolder ID="PlaceHolderOtherDevice" runat="server">
<asp:DropDownList ID="DropDownListUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListUsers_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListDevices" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListDevices_SelectedIndexChanged" />
</asp:PlaceHolder>
<asp:DropDownList ID="DropDownListCommands" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListCommands_SelectedIndexChanged" />
<asp:DropDownList ID="DropDownListTransport" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListTransport_SelectedIndexChanged" />
<asp:PlaceHolder ID="PlacveHolderExtServer" runat="server">
<asp:PlaceHolder ID="PlaceHolderTcpSettings" runat="server">
<asp:TextBox ID="TextBoxHostname" runat="server" />
<asp:TextBox ID="TextBoxPort" runat="server" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderHttpSettings" runat="server">
<asp:TextBox ID="TextBoxUrl" runat="server" />
</asp:PlaceHolder>
</asp:PlaceHolder>
<asp:DropDownList ID="DropDownListMode" runat="server">
<asp:ListItem Value="0" Text="Start" />
<asp:ListItem Value="1" Text="End" />
<asp:ListItem Value="2" Text="Both" />
</asp:DropDownList>
