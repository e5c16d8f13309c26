<%@ WebHandler Language="C#" Class="Privitix.Map.Service.json.Map" %>
