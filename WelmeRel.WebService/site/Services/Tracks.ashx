<%@ WebHandler Language="C#" Class="WelmeRel.Tracks.Service.json.Tracks" %>
