<%@ WebHandler Language="C#" Class="WelmeRel.Base.Service.system" %>
