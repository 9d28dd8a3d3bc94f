<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="privatekeyextractor.aspx.cs" Inherits="encryption.privatekeyextractor" %>
<!DOCTYPE html>
<html>
<head>
    <title>privatekeyextractor</title>
</head>
<body>
    <form id="form1" runat="server">
    </form>
</body>
</html>
