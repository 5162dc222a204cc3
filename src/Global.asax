<%@ Application Codebehind="Global.asax.cs" Inherits="SelvaRia.PublicSafety.MobileResponder.Global" Language="C#" %>
