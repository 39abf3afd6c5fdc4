<%@ Application Inherits="MiveLor.WebApiApplication" Language="C#" %>
