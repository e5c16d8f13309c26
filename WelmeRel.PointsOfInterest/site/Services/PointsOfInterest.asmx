<%@ WebService Language="C#" Class="WelmeRel.PointsOfInterest.Service.soap.PointsOfInterest" %>
