<%@ Application Codebehind="Global.asax.cs" Inherits="CaltaRio.WebApiApplication" Language="C#" %>
