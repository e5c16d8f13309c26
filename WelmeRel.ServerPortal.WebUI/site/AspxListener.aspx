<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.ServerPortal.WebUI.WelmeRelASPXListener" %>
