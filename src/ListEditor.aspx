<%@ Page Title="List Editor" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="LantaRex._ListEditor" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
    <p><asp:Button ID="ReturnButton" runat="server" Text="Return" OnClick="ReturnButton_Click" /></p>
    <h2><asp:Label ID="ListTitleLabel" runat="server" /></h2>
    <asp:Table ID="Table1" runat="server" CellPadding="4">
        <asp:TableRow VerticalAlign="Top">
            <asp:TableCell>
                <asp:ListBox ID="ListBox1" runat="server" Rows="10" AutoPostBack="true"
                    OnSelectedIndexChanged="ListBox1_SelectedIndexChanged" />
            </asp:TableCell>
            <asp:TableCell>
                <asp:Label ID="ItemLabel1" runat="server" AssociatedControlID="ItemText1" /> <asp:TextBox ID="ItemText1" runat="server" /><br />
                <asp:Label ID="ItemLabel2" runat="server" AssociatedControlID="ItemText2" /> <asp:TextBox ID="ItemText2" runat="server" /><br />
                <asp:Label ID="ItemLabel3" runat="server" AssociatedControlID="ItemText3" /> <asp:TextBox ID="ItemText3" runat="server" /><br />
                <asp:Label ID="ItemLabel4" runat="server" AssociatedControlID="ItemText4" /> <asp:TextBox ID="ItemText4" runat="server" />
            </asp:TableCell>
        </asp:TableRow>
    </asp:Table>
    <p>
        <asp:Button ID="AddButton" runat="server" Text="Add" OnClick="AddButton_Click" Visible="false" />
        <asp:Button ID="ModifyButton" runat="server" Text="Modify" OnClick="ModifyButton_Click" Visible="false" />
        <asp:Button ID="DeleteButton" runat="server" Text="Delete" OnClick="DeleteButton_Click" Visible="false" />
    </p>
</asp:Content>
