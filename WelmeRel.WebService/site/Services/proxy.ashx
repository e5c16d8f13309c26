<%@ WebHandler Language="C#" Class="WelmeRel.Base.Service.proxy" %>
