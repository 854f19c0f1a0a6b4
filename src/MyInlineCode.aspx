<%@ Page Language="C#" AutoEventWireup="true" Inherits="LantaRex.MyInlineCode" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>My Inline Code</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Inline code: the time on the server is <%= DateTime.Now.ToString("HH:mm:ss") %>.</p>
    </form>
</body>
</html>
