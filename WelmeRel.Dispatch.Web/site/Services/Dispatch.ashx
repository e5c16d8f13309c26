<%@ WebHandler Language="C#" Class="WelmeRel.Dispatch.Web.Service.json.Dispatch" %>
