<%@ WebHandler Language="C#" Class="WelmeRel.Directory.Service.json.Directory" %>
