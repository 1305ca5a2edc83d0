<%@ Page Language="C#" Inherits="ProjectEnterprise._getfastpagecount" %>
