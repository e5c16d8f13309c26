<%@ WebHandler Language="C#" Class="WelmeRel.IconLibrary.Service.json.IconLibrary" %>
