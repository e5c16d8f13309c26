<%@ WebHandler Language="C#" Class="WelmeRel.Net.Service.json.Net" %>
