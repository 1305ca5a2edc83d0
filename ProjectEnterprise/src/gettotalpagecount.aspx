<%@ Page Language="C#" Inherits="ProjectEnterprise._gettotalpagecount" %>
