<%@ Page Title="Home" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="_Default.aspx.cs" Inherits="encryption._Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
    <ul>
        <li><a href="Newprivatekey.aspx">Newprivatekey</a></li>
        <li><a href="WebForm1.aspx">WebForm1</a></li>
        <li><a href="index.aspx">index</a></li>
        <li><a href="Revocation.aspx">Revocation</a></li>
        <li><a href="getprivatekey.aspx">getprivatekey</a></li>
        <li><a href="privatekeyextractor.aspx">privatekeyextractor</a></li>
    </ul>
</asp:Content>
