<%@ WebHandler Language="C#" Class="WelmeRel.Notes.Web.Service.json.Notes" %>
