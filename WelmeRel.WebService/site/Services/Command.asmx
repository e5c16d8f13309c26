<%@ WebService Language="C#" Class="WelmeRel.Directory.Service.soap.Command" %>
