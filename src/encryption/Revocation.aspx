<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Revocation.aspx.cs" Inherits="encryption.Revocation" %>
<!DOCTYPE html>
<html>
<head>
    <title>Revocation</title>
    <script type="text/javascript">
        function Encrypt() {
            return true;
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:TextBox ID="txt9" runat="server" />
        <asp:TextBox ID="txt10" runat="server" />
        <asp:TextBox ID="txt11" runat="server" />
        <asp:Label ID="lbl1" runat="server" />
        <asp:Button ID="btnCertificate" runat="server" Text="Check certificates" OnClick="btnCertificate_Click" />
    </form>
</body>
</html>
