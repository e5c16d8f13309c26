<%@ WebService Language="C#" Class="WelmeRel.CustomFields.Web.Service.soap.CustomFields" %>
