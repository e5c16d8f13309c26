<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.Controls.SliderButton" %>
<span id="sliderButton" runat="server">On/Off</span>
