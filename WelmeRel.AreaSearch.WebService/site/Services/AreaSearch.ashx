<%@ WebHandler Language="C#" Class="WelmeRel.AreaSearch.Web.Service.json.AreaSearch" %>
