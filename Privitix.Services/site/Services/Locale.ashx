<%@ WebHandler Language="C#" Class="Privitix.Localization.Service.json.Locale" %>
