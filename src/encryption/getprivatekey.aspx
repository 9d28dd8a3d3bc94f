<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="getprivatekey.aspx.cs" Inherits="encryption.getprivatekey" %>
<!DOCTYPE html>
<html>
<head>
    <title>getprivatekey</title>
    <script type="text/javascript">
        function doSign() {
            return true;
        }
        function doVerify() {
            return true;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="TextBox1" runat="server" TextMode="MultiLine" />
        <asp:TextBox ID="TextBox2" runat="server" />
        <asp:TextBox ID="TextBox3" runat="server" />
        <asp:TextBox ID="TextBox4" runat="server" />
        <asp:Button ID="Button1" runat="server" Text="Sign the feed" OnClick="Button1_Click" />
        <asp:Button ID="Button2" runat="server" Text="Sign" OnClick="Button2_Click" />
        <asp:Button ID="Button3" runat="server" Text="Verify" />
    </form>
</body>
</html>
