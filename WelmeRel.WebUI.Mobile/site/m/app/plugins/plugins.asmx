<%@ WebService Language="C#" Class="WelmeRel.WebUI.Mobile.app.plugins.plugins" %>
