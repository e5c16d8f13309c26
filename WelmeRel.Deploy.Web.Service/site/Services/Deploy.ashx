<%@ WebHandler Language="C#" Class="WelmeRel.Deploy.Web.Service.json.Deploy" %>
