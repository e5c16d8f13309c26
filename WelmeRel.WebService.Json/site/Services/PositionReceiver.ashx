<%@ WebHandler Language="C#" Class="WelmeRel.WebService.Json.PositionReceiver" %>
