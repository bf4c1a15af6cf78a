<%@ Application Codebehind="Global.asax.cs" Inherits="UI.MvcApplication" Language="C#" %>
