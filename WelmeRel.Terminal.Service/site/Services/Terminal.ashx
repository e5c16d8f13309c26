<%@ WebHandler Language="C#" Class="WelmeRel.Terminal.Service.json.Terminal" %>
