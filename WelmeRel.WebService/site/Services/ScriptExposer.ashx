<%@ WebHandler Language="C#" Class="WelmeRel.Directory.Service.ScriptExposer" %>
