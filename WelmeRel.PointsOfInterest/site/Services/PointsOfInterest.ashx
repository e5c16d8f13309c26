<%@ WebHandler Language="C#" Class="WelmeRel.PointsOfInterest.Service.json.PointsOfInterest" %>
