<%@ WebHandler Language="C#" Class="WelmeRel.Terminal.Service.Profiler.json.TerminalProfiler" %>
