<%@ Page Language="C#" %>
<%@ Import Namespace="Tiger.Common" %>
<!DOCTYPE html>
<html>
<head><title>Tiger.Common example</title></head>
<body>
  <h1>Tiger.Common request helpers</h1>
  <ul>
    <li>IsLocalMachine: <%= SystemFunction.IsLocalMachine %></li>
    <li>BrowsingIP: <%= SystemFunction.BrowsingIP %></li>
    <li>RequestHeader: <%= SystemFunction.RequestHeader() %></li>
    <li>ImageUrlHeader: <%= SystemFunction.ImageUrlHeader %></li>
    <li>URLFileExists(Default.aspx): <%= SystemFunction.URLFileExists("Default.aspx") %></li>
    <li>URLFileExists(missing.aspx): <%= SystemFunction.URLFileExists("missing.aspx") %></li>
  </ul>
</body>
</html>
