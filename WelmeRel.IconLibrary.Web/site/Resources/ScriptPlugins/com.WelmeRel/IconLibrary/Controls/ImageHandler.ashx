<%@ WebHandler Language="C#" Class="WelmeRel.IconLibrary.ImageHandler" %>
