<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="test.aspx.cs" Inherits="Service.test" %>
<form id="form1" runat="server">
</form>
