<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="WebForm1.aspx.cs" Inherits="encryption.WebForm1" %>
<!DOCTYPE html>
<html>
<head>
    <title>WebForm1</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="TextBox1" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Button" />
    </form>
</body>
</html>
