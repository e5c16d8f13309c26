<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Reporting.Web.v3.Controls.ReportQueryControl" %>
<%@ Register TagPrefix="uc" TagName="ReportParameterEditControl" Src="~/Reporting/Controls/ReportParameterEditControl.ascx" %>
<%@ Register TagPrefix="uc" TagName="ReportParameterSelectorControl" Src="~/Reporting/Controls/ReportParameterSelectorControl.ascx" %>
<asp:Panel ID="ProcessDialogue" runat="server"></asp:Panel>
<asp:Label ID="LabelProcessMessage" runat="server" />
<asp:Button ID="ButtonProcessNo" runat="server" OnClick="ButtonProcessNo_Clicked" />
<asp:Button ID="ButtonProcessYes" runat="server" OnClick="ButtonProcessYes_Clicked" />
<asp:DropDownList ID="DropDownListProcessApplications" runat="server" />
<asp:DropDownList ID="DropDownListProcessDate" runat="server" />
<asp:Repeater ID="RepeaterUserQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterProviderQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterSpeedQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:Repeater ID="RepeaterQueries" runat="server" OnItemDataBound="RepeaterQuery_DataItemBound"><ItemTemplate>
<img id="imgTable" runat="server" /><asp:LinkButton ID="LinkButtonQuery" runat="server" OnClick="LinkButtonQuery_Clicked" CommandArgument='<%# Eval("ID") %>' Text='<%# Eval("Name") %>' />
<div id="cols" runat="server"><asp:Repeater ID="RepeaterQueryColumns" runat="server"><ItemTemplate><%# Eval("ColumnName") %> </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater>
<asp:TextBox ID="TextBoxName" runat="server" />
<asp:RadioButtonList ID="RadioButtonListSqlDialects" runat="server" OnSelectedIndexChanged="RadioButtonListSqlDialects_SelectedIndexChanged" />
<asp:TextBox ID="TextBoxMySQL" runat="server" TextMode="MultiLine" />
<asp:TextBox ID="TextBoxTSQL" runat="server" TextMode="MultiLine" />
<asp:Button ID="ButtonExecute" runat="server" OnClick="ButtonExecute_Clicked" />
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonDeleteQuery" runat="server" OnClick="ButtonDeleteQuery_Clicked" />
<uc:ReportParameterSelectorControl ID="ReportParameterSelector" runat="server" OnParameterEditing="ReportParameterSelector_ParamEdit" OnControlError="ParameterSelector_Error" />
<uc:ReportParameterEditControl ID="ReportParameterEdit" runat="server" OnAddParameter="ReportParameterEditControl_Add" OnCancelParameter="ReportParameterEditControl_Cancel" OnControlError="ParameterEdit_Error" />
<asp:Button ID="ButtonAddParameter" runat="server" OnClick="ButtonAddParameter_Clicked" />
<asp:PlaceHolder ID="PlaceHolderQuery" runat="server"></asp:PlaceHolder>
<asp:GridView ID="GridViewQueryResult" runat="server" />
<asp:Panel ID="ButtonPanel" runat="server"></asp:Panel>
<asp:Button ID="ButtonBack" runat="server" OnClick="ButtonBack_Clicked" />
<div id="DivSaveWithErrorsDialogue" runat="server"></div>
<asp:Label ID="LabelSaveWithWarningTitle" runat="server" />
<asp:Button ID="ButtonForceSave" runat="server" OnClick="ButtonForceSave_Clicked" />
<asp:Button ID="ButtonCancelSave" runat="server" OnClick="ButtonCancelSave_Clicked" />
<div id="DivDeleteWithErrorsDialouge" runat="server"></div>
<asp:Label ID="LabelDeleteWithWarningsTitle" runat="server" />
<asp:Button ID="ButtonForceDelete" runat="server" OnClick="ButtonForceDelete_Clicked" />
<asp:Button ID="ButtonCancelDelete" runat="server" OnClick="ButtonCancelDelete_Clicked" />
<input type="hidden" id="cbOpen" runat="server" />
