<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reports.Web.StoredReportControl" %>
<asp:PlaceHolder ID="PlaceHolderContent" runat="server" />
<asp:PlaceHolder ID="PlaceHolderEditInsertControls" runat="server">
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Click" />
<asp:Button ID="ButtonRender" runat="server" OnClick="ButtonRender_Click" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderViewControls" runat="server">
<asp:Button ID="ButtonPreviousPeriod" runat="server" OnClick="ButtonPreviousPeriod_Previous" />
<asp:DropDownList ID="DropDownListPeriodSkip" runat="server" AutoPostBack="true" OnSelectedIndexChanged="SkipPeriod_SelectedIndexChanged" />
<asp:Button ID="ButtonNextPeriod" runat="server" OnClick="ButtonNextPeriod_Next" />
<input type="button" id="btnPrint" runat="server" onclick="print()" />
</asp:PlaceHolder>
<asp:Label ID="LabelError" runat="server" />
<asp:PlaceHolder ID="PlaceHolderRenderArea" runat="server" />
