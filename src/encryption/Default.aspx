<%@ Page Title="Home" Language="C#" MasterPageFile="~/SiteMaster.master" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="encryption._Default" %>
<asp:Content ContentPlaceHolderID="MainContent" runat="server">
</asp:Content>
