<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="index.aspx.cs" Inherits="encryption.index" %>
<!DOCTYPE html>
<html>
<head>
    <title>index</title>
    <script type="text/javascript">
        function Encrypt() {
            return true;
        }
        function doSign() {
            return true;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager runat="server" />
        <asp:TextBox ID="txt9" runat="server" />
        <asp:TextBox ID="txt10" runat="server" />
        <asp:TextBox ID="prvkey1" runat="server" TextMode="MultiLine" />
        <asp:Button ID="btnCertificate" runat="server" Text="Certificate" OnClick="btnCertificate_Click" />
        <asp:Button ID="btnSubmit" runat="server" Text="Sign and verify" OnClick="btnSubmit_Click" />
        <asp:Button ID="btnprv" runat="server" Text="Sign" OnClick="btnprv_Click" />
    </form>
</body>
</html>
