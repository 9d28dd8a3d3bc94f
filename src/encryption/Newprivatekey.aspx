<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Newprivatekey.aspx.cs" Inherits="encryption.Newprivatekey" %>
<!DOCTYPE html>
<html>
<head>
    <title>Newprivatekey</title>
    <script type="text/javascript">
        function encrypt() {
            var xhr = new XMLHttpRequest();
            xhr.open("POST", "Newprivatekey.aspx/GetEncryptedString", true);
            xhr.setRequestHeader("Content-Type", "application/json; charset=utf-8");
            xhr.onload = function () {
                document.getElementById("txtencrypted").value = JSON.parse(xhr.responseText).d;
            };
            xhr.send(JSON.stringify({ str1: document.getElementById("txtencrypted").value }));
            return false;
        }
        function decrypt() {
            return true;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="txtprivatekey" runat="server" TextMode="MultiLine" />
        <asp:TextBox ID="txtpublickey" runat="server" TextMode="MultiLine" />
        <asp:TextBox ID="txtencrypted" runat="server" TextMode="MultiLine" />
        <asp:TextBox ID="txtdecrypted" runat="server" TextMode="MultiLine" />
        <asp:Button ID="btnPrvkey" runat="server" Text="Encrypt (web method)" />
        <asp:Button ID="btnverify" runat="server" Text="Decrypt" OnClick="btnverify_Click" />
        <asp:Button ID="Button1" runat="server" Text="Encrypt and decrypt" OnClick="Button1_Click1" />
        <asp:Button ID="btnencrypt" runat="server" Text="Encrypt" />
        <asp:Button ID="btndecrypt" runat="server" Text="Decrypt" />
        <asp:Button ID="btndecrypt0" runat="server" Text="Encrypt with key" OnClick="btndecrypt0_Click" />
    </form>
</body>
</html>
