<%@ WebHandler Language="C#" Class="WelmeRel.ServiceDeps.core" %>
