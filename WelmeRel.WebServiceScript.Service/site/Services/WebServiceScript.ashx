<%@ WebHandler Language="C#" Class="WelmeRel.WebServiceScript.Service.json.WebServiceScript" %>
