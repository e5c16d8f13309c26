<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.ToolsTerminal" %>
<%@ Register TagPrefix="uc" TagName="TerminalSearch" Src="~/Resources/ScriptPlugins/com.WelmeRel/TerminalWindow/Web/TerminalSearch.ascx" %>
<uc:TerminalSearch ID="TerminalSearch1" runat="server" />
