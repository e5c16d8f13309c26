<%@ WebService Language="C#" Class="WelmeRel.Tracks.Service.soap.Tracks" %>
