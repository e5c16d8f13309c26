<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportQueryControl" %>
<%@ Register TagPrefix="uc" TagName="ReportParameterEditControl" Src="~/Reporting/Controls/ReportParameterEditControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportParameterSelectorControl" Src="~/Reporting/Controls/ReportParameterSelectorControl.ascx" %>
<asp:Panel ID="ProcessDialogue" runat="server"></asp:Panel>
<asp:Label ID="LabelProcessMessage" runat="server" />
<asp:Button ID="ButtonProcessNo" runat="server" Text="No" OnClick="ButtonProcessNo_Clicked" />
<asp:Button ID="ButtonProcessYes" runat="server" Text="Yes" OnClick="ButtonProcessYes_Clicked" />
<asp:DropDownList ID="DropDownListProcessApplications" runat="server" />
<asp:DropDownList ID="DropDownListProcessDate" runat="server" />
<asp:Repeater ID="RepeaterUserQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# HttpUtility.HtmlEncode((string)Eval("Name")) %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterProviderQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# HttpUtility.HtmlEncode((string)Eval("Name")) %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterSpeedQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# HttpUtility.HtmlEncode((string)Eval("Name")) %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# HttpUtility.HtmlEncode((string)Eval("Name")) %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:RadioButtonList ID="RadioButtonListSqlDialects" runat="server" OnSelectedIndexChanged="RadioButtonListSqlDialects_SelectedIndexChanged" />
<asp:TextBox ID="TextBoxMySQL" runat="server" TextMode="MultiLine" />
<asp:TextBox ID="TextBoxTSQL" runat="server" TextMode="MultiLine" />
<asp:Button ID="ButtonExecute" runat="server" Text="Execute" OnClick="ButtonExecute_Clicked" />
<asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonDeleteQuery" runat="server" Text="Delete" OnClick="ButtonDeleteQuery_Clicked" />
<uc:ReportParameterSelectorControl ID="ReportParameterSelector" runat="server" OnParameterEditing="ReportParameterSelector_ParamEdit" OnControlError="ParameterSelector_Error" />
<uc:ReportParameterEditControl ID="ReportParameterEdit" runat="server" OnAddParameter="ReportParameterEditControl_Add" OnCancelParameter="ReportParameterEditControl_Cancel" OnControlError="ParameterEdit_Error" />
<asp:Button ID="ButtonAddParameter" runat="server" Text="Add parameter" OnClick="ButtonAddParameter_Clicked" />
<asp:PlaceHolder ID="PlaceHolderQuery" runat="server"></asp:PlaceHolder>
<asp:GridView ID="GridViewQueryResult" runat="server" />
<asp:Panel ID="ButtonPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonBack" runat="server" Text="Back" OnClick="ButtonBack_Clicked" />
<div id="DivSaveWithErrorsDialogue" runat="server"></div>
<asp:Label ID="LabelSaveWithWarningTitle" runat="server" />
<asp:Button ID="ButtonForceSave" runat="server" Text="Force save" OnClick="ButtonForceSave_Clicked" />
<asp:Button ID="ButtonCancelSave" runat="server" Text="Cancel" OnClick="ButtonCancelSave_Clicked" />
<div id="DivDeleteWithErrorsDialouge" runat="server"></div>
<asp:Label ID="LabelDeleteWithWarningsTitle" runat="server" />
<asp:Button ID="ButtonForceDelete" runat="server" Text="Force delete" OnClick="ButtonForceDelete_Clicked" />
<asp:Button ID="ButtonCancelDelete" runat="server" Text="Cancel" OnClick="ButtonCancelDelete_Clicked" />
<input type="hidden" id="cbOpen" runat="server" />
