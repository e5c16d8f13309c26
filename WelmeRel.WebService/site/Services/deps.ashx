<%@ WebHandler Language="C#" Class="WelmeRel.ServiceDeps.deps" %>
