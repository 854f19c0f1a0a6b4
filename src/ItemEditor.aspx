<%@ Page Title="Item Editor" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="LantaRex._ItemEditor" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
    <p><asp:Button ID="ReturnButton" runat="server" Text="Return" OnClick="ReturnButton_Click" /></p>
    <h2><asp:Label ID="ItemTitleLabel" runat="server" /></h2>
    <p>
        <asp:Label runat="server" AssociatedControlID="NameText" Text="Name:" /> <asp:TextBox ID="NameText" runat="server" /><br />
        <asp:Label runat="server" AssociatedControlID="EmployeeIDText" Text="Employee ID:" /> <asp:TextBox ID="EmployeeIDText" runat="server" />
    </p>
    <p><asp:Button ID="ModifyButton" runat="server" Text="Modify" OnClick="ModifyButton_Click" /></p>
</asp:Content>
