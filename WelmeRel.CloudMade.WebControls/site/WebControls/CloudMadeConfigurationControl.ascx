<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.CloudMade.Web.Controls.CloudMadeConfigurationControl" %>
