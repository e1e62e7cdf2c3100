<%@ Application Inherits="SpaceBuilder.Web.Global" Language="C#" %>
