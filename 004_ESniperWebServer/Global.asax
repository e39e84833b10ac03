<%@ Application Codebehind="Global.asax.cs" Inherits="E_SniperWebServer.MvcApplication" Language="C#" %>
