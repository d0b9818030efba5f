<%@ Application Inherits="ca.PriveRen.BraleRix.Website.MvcApplication" Language="C#" %>
