<%@ WebHandler Language="C#" Class="WelmeRel.Admin.Service.json.Role" %>
