<%@ Page Language="C#" Inherits="ProjectEnterprise.License" %>
