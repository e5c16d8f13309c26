<%@ WebHandler Language="C#" Class="WelmeRel.SignUp.Service.json.SignUp" %>
