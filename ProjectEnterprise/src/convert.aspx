<%@ Page Language="C#" Inherits="ProjectEnterprise._convert" %>
