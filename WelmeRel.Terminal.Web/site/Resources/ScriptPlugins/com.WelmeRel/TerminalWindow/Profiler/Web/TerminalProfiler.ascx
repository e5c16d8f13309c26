<%@ Control Language="C#" AutoEventWireup="true" Inherits="WelmeRel.Terminal.Profiler.Web.TerminalProfiler" %>
