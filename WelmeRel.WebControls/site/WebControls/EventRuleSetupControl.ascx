<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.EventRuleSetupControl" %>
<%@ Register TagPrefix="wc" Namespace="WelmeRel.WebControls" Assembly="WelmeRel.WebControls" %>
<%@ Register TagPrefix="uc" TagName="ErrorControl" Src="~/WebControls/ErrorControl.ascx" %>
<asp:PlaceHolder ID="PlaceHolderListRules" runat="server">
<asp:GridView ID="GridViewRules" runat="server" AutoGenerateColumns="false" DataKeyNames="ID" OnSelectedIndexChanged="GridViewRules_SelectedIndexChanged">
<Columns>
<asp:ButtonField CommandName="Select" DataTextField="Name" />
<asp:TemplateField><ItemTemplate><uc:ErrorControl ID="RuleErrorControl" runat="server" /></ItemTemplate></asp:TemplateField>
</Columns>
</asp:GridView>
<asp:Button ID="ButtonAddNew" runat="server" OnClick="ButtonAddNew_Clicked" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="PlaceHolderEditRule" runat="server" Visible="false">
<wc:AccordionWizard ID="Accordion" runat="server" OnItemExpand="Accordion_ItemExpand" OnItemCollapse="Accordion_ItemCollapse" OnNextItem="Accordion_Next" OnPreviousItem="Accordion_Previous">
<WizardHeaders>
<HeaderTemplate><%# Container.Item.Title %><uc:ErrorControl ID="ErrorControlStep" runat="server" /></HeaderTemplate>
<ExpandedHeaderTemplate><%# Container.Item.Title %><uc:ErrorControl ID="ErrorControlStep" runat="server" /></ExpandedHeaderTemplate>
<DisabledHeaderTemplate><%# Container.Item.Title %></DisabledHeaderTemplate>
</WizardHeaders>
<AccordionHeaders>
<HeaderTemplate><asp:LinkButton ID="LinkButtonExpand" runat="server" CommandName="Expand" CommandArgument='<%# Container.Item.Index %>' Text='<%# Container.Item.Title %>' /><uc:ErrorControl ID="ErrorControlStep" runat="server" /></HeaderTemplate>
<ExpandedHeaderTemplate><asp:LinkButton ID="LinkButtonCollapse" runat="server" CommandName="Collapse" CommandArgument='<%# Container.Item.Index %>' Text='<%# Container.Item.Title %>' /><uc:ErrorControl ID="ErrorControlStep" runat="server" /></ExpandedHeaderTemplate>
<DisabledHeaderTemplate><%# Container.Item.Title %></DisabledHeaderTemplate>
</AccordionHeaders>
<Items>
<wc:AccordionItem ID="Step1" runat="server" Title="Rule">
<ItemTemplate>
<asp:TextBox ID="TextBoxRuleName" runat="server" />
<asp:TextBox ID="TextBoxRuleDescription" runat="server" />
<asp:RadioButton ID="RadioButtonOfflineAndRealTime" runat="server" GroupName="Mode" />
<asp:RadioButton ID="RadioButtonOffline" runat="server" GroupName="Mode" />
</ItemTemplate>
<NavigationTemplate>
<asp:Button ID="ButtonStep1Next" runat="server" CommandName="NextItem" CommandArgument="0" Text="Next" />
</NavigationTemplate>
</wc:AccordionItem>
<wc:AccordionItem ID="Step2" runat="server" Title="Users">
<ItemTemplate>
<asp:Repeater ID="RepeaterTags" runat="server" OnItemDataBound="RepeaterTags_DataBinding">
<ItemTemplate><asp:CheckBox ID="CheckBoxTag" runat="server" /><uc:ErrorControl ID="ErrorControlNoUserInTag" runat="server" /></ItemTemplate>
</asp:Repeater>
</ItemTemplate>
<NavigationTemplate>
<asp:Button ID="ButtonStep2Prev" runat="server" CommandName="PreviousItem" CommandArgument="1" Text="Previous" />
<asp:Button ID="ButtonStep2Next" runat="server" CommandName="NextItem" CommandArgument="1" Text="Next" />
</NavigationTemplate>
</wc:AccordionItem>
<wc:AccordionItem ID="Step3" runat="server" Title="Schedule">
<ItemTemplate>
<asp:Panel ID="PanelPreConditions" runat="server" />
<asp:CheckBox ID="CheckBoxFinishOnPreCond" runat="server" />
</ItemTemplate>
<NavigationTemplate>
<asp:Button ID="Button1" runat="server" CommandName="PreviousItem" CommandArgument="2" Text="Previous" />
<asp:Button ID="Button2" runat="server" CommandName="NextItem" CommandArgument="2" Text="Next" />
</NavigationTemplate>
</wc:AccordionItem>
<wc:AccordionItem ID="Step4" runat="server" Title="Expressions">
<ItemTemplate>
<asp:Panel ID="PanelExpressions" runat="server" />
<asp:DropDownList ID="DropDownListExpressionTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListExpressionTypes_SelectedIndexChanged" />
<asp:PlaceHolder ID="PlaceHolderBooleanOperator" runat="server">
<asp:RadioButton ID="RadioButtonOr" runat="server" Text="Or" GroupName="Operator" />
<asp:RadioButton ID="RadioButtonAnd" runat="server" Text="And" GroupName="Operator" />
</asp:PlaceHolder>
<img id="imgAdvClose" runat="server" alt="" />
<img id="imgAdvOpen" runat="server" alt="" />
<div id="PanelExpressionsAdvanced" runat="server">
<asp:Panel ID="PanelEndExpressions" runat="server" />
<asp:DropDownList ID="DropDownListEndExpressionTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListEndExpressionTypes_SelectedIndexChanged" />
<asp:PlaceHolder ID="PlaceHolderEndBooleanOperator" runat="server">
<asp:RadioButton ID="RadioButtonEndOr" runat="server" Text="Or" GroupName="EndOperator" />
<asp:RadioButton ID="RadioButtonEndAnd" runat="server" Text="And" GroupName="EndOperator" />
</asp:PlaceHolder>
</div>
<asp:Panel ID="PanelPostConditions" runat="server" />
</ItemTemplate>
<NavigationTemplate>
<asp:Button ID="ButtonStep3Prev" runat="server" CommandName="PreviousItem" CommandArgument="3" Text="Previous" />
<asp:Button ID="ButtonStep3Next" runat="server" CommandName="NextItem" CommandArgument="3" Text="Next" />
</NavigationTemplate>
</wc:AccordionItem>
<wc:AccordionItem ID="Step5" runat="server" Title="Notifiers">
<ItemTemplate>
<asp:Panel ID="PanelNotifiers" runat="server" />
<asp:DropDownList ID="DropDownListNotifierTypes" runat="server" AutoPostBack="true" OnSelectedIndexChanged="DropDownListNotifierTypes_SelectedIndexChanged" />
</ItemTemplate>
<NavigationTemplate>
<asp:Button ID="ButtonStep4Prev" runat="server" CommandName="PreviousItem" CommandArgument="4" Text="Previous" />
<asp:Button ID="ButtonStep4Next" runat="server" CommandName="NextItem" CommandArgument="4" Text="Next" />
</NavigationTemplate>
</wc:AccordionItem>
</Items>
</wc:AccordionWizard>
<asp:PlaceHolder ID="PlaceHolderFinish" runat="server">
<asp:Button ID="ButtonSave" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonCancel" runat="server" OnClick="ButtonCancel_Clicked" />
<asp:PlaceHolder ID="PlaceHolderDelete" runat="server"><asp:Button ID="ButtonDelete" runat="server" OnClick="ButtonDelete_Clicked" /></asp:PlaceHolder>
</asp:PlaceHolder>
</asp:PlaceHolder>
<asp:Label ID="LabelUnhandledError" runat="server" />
<div id="DivSaveWithErrorsDialogue" runat="server" visible="false">
<asp:Label ID="LabelSaveWithWarningTitle" runat="server" />
<asp:Button ID="ButtonSaveIgnoreWarnings" runat="server" OnClick="ButtonSave_Clicked" />
<asp:Button ID="ButtonCloseWarningDialouge" runat="server" OnClick="ButtonCloseWarningDialouge_Clicked" />
</div>
