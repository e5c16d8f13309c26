<%@ WebHandler Language="C#" Class="WelmeRel.CustomFields.Web.Service.json.CustomFields" %>
