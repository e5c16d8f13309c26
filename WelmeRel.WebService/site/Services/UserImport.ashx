<%@ WebHandler Language="C#" Class="WelmeRel.Admin.Service.UserImport" %>
