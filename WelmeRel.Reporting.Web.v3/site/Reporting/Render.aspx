<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Render" %>
<%@ Register TagPrefix="uc" TagName="ProcessPendingControl" Src="~/Reporting/Controls/ProcessPendingControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportParameterSelectorControl" Src="~/Reporting/Controls/ReportParameterSelectorControl.ascx" %>
<html>
<head runat="server"><title>Report</title></head>
<body>
<form id="form1" runat="server">
<asp:Label ID="ReportName" runat="server" /><asp:Label ID="ReportDescription" runat="server" />
<asp:HiddenField ID="toggleParamsState" runat="server" />
<asp:PlaceHolder ID="PlaceHolderParameters" runat="server">
<uc:ReportParameterSelectorControl ID="ParameterSelector" runat="server" OnControlError="ParameterSelector_Error" />
<asp:DropDownList ID="DropDownListRenderers" runat="server" />
<asp:CheckBox ID="CheckBoxSendEmail" runat="server" Text="Send e-mail" />
<asp:TextBox ID="TextBoxSendEmail" runat="server" />
<asp:RegularExpressionValidator ID="RegularExpressionValidatorSendEmail" runat="server" ControlToValidate="TextBoxSendEmail" ValidationExpression="[^@\s]+@[^@\s]+" />
<asp:Button ID="ButtonRender" runat="server" OnClick="ButtonRender_Click" />
<input type="button" id="ButtonPrint" runat="server" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderMessage" runat="server" Visible="false"><asp:Label ID="LabelMessage" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderError" runat="server" Visible="false"><asp:Label ID="LabelErrorMessage" runat="server" /></asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderProcessPending" runat="server">
<uc:ProcessPendingControl ID="ProcessPending" runat="server" Visible="false" OnProcessPendingDone="ProcessPending_Done" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderRenderingInProgress" runat="server" Visible="false">
<asp:Label ID="LabelRenderingInProgress" runat="server" />
<asp:Button ID="ButtonAbortRendering" runat="server" Text="Abort" OnClick="ButtonAbortRendering_Click" />
</asp:PlaceHolder>
<asp:HiddenField ID="HiddenQueueItemID" runat="server" />
<asp:HiddenField ID="HiddenTmpFilePath" runat="server" />
<asp:HiddenField ID="HiddenCmdError" runat="server" />
<asp:Button ID="ButtonComplete" runat="server" Text="Complete" OnClick="ButtonComplete_Click" />
<asp:Literal ID="LiteralHTML" runat="server" />
</form>
</body>
</html>
