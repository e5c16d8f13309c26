<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.WebControls.ChangePasswordControl" %>
