<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Web.QueueErrors" %>
<div id="divSuccess" runat="server" visible="false">Saved</div>
<div id="divError" runat="server" visible="false"><asp:Label ID="lblError" runat="server" /></div>
<asp:TextBox ID="txtEmail" runat="server" />
<asp:TextBox ID="txtRetryCount" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidator" runat="server" ControlToValidate="txtRetryCount" ValidationExpression="\d+" />
<asp:Button ID="btnSaveEmail" runat="server" OnClick="OnClick_SaveEmail" Text="Save" />
<asp:Repeater ID="RepeaterQueueErrors" runat="server">
<ItemTemplate>
<asp:Label ID="lblCmdID" runat="server" Visible="false" Text='<%# Eval("ID") %>' />
<asp:CheckBox ID="chkIsFailureNotificationEnabled" runat="server" Text="Failure notification" Checked='<%# Eval("IsFailureNotificationEnabled") %>' />
</ItemTemplate>
</asp:Repeater>
<asp:Button ID="btnSaveFailureNotiication" runat="server" OnClick="OnClick_SaveFailureNotiication" Text="Save" />
