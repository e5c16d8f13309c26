<%@ Page Language="C#" AutoEventWireup="true" Inherits="WelmeRel.BuddyTracker.WebUI.imageFactory" %>
