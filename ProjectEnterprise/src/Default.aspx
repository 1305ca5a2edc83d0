<%@ Page Language="C#" Inherits="ProjectEnterprise._Default" %>
<html><body><ul>
<% foreach (string file in System.IO.Directory.GetFiles(loadConfig(Request).documentPath)) { string name = HttpUtility.UrlEncode(System.IO.Path.GetFileName(file)); %>
<li><%= HttpUtility.HtmlEncode(System.IO.Path.GetFileName(file)) %>: <a href="convert.aspx?document=<%= name %>">page 1</a>,
<a href="getfastpagecount.aspx?document=<%= name %>">fast page count</a>, <a href="gettotalpagecount.aspx?document=<%= name %>">total page count</a></li>
<% } %>
</ul></body></html>
