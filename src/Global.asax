<%@ Application Codebehind="Global.asax.cs" Inherits="CalculadoraTallas.MvcApplication" Language="C#" %>
