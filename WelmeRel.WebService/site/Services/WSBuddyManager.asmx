<%@ WebService Language="C#" Class="WelmeRel.WebService.WSBuddyManager" %>
