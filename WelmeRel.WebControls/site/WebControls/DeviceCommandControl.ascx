<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.DeviceCommandControl" %>
<%@ Register TagPrefix="uc" TagName="DeviceCommandStatusControl" Src="~/WebControls/DeviceCommandStatusControl.ascx" %>
<uc:DeviceCommandStatusControl ID="DeviceCommandStatusControl" runat="server" />
