<%@ Page Title="Offices" Language="C#" MasterPageFile="~/Site.Master" AutoEventWireup="true" Inherits="LantaRex._Default" %>
<asp:Content runat="server" ContentPlaceHolderID="MainContent">
    <p>
        <asp:Button ID="CreateDbButton" runat="server" Text="Create DB" OnClick="CreateDbButton_Click" />
        <asp:Label ID="ReadFromLabel" runat="server" />
    </p>
    <asp:Table ID="Table1" runat="server" GridLines="Both" CellPadding="4">
        <asp:TableRow>
            <asp:TableCell>Rooms</asp:TableCell>
            <asp:TableCell>
                <asp:RadioButtonList ID="RadioButtonList1" runat="server" RepeatDirection="Horizontal" AutoPostBack="true"
                    OnSelectedIndexChanged="RadioButtonList1_SelectedIndexChanged">
                    <asp:ListItem Selected="True">General</asp:ListItem>
                    <asp:ListItem>Computers</asp:ListItem>
                    <asp:ListItem>Phones</asp:ListItem>
                    <asp:ListItem>Occupant</asp:ListItem>
                </asp:RadioButtonList>
            </asp:TableCell>
        </asp:TableRow>
        <asp:TableRow VerticalAlign="Top">
            <asp:TableCell>
                <asp:ListBox ID="ListBox1" runat="server" Rows="10" AutoPostBack="true"
                    OnSelectedIndexChanged="ListBox1_SelectedIndexChanged" />
            </asp:TableCell>
            <asp:TableCell />
        </asp:TableRow>
    </asp:Table>
    <p>
        <asp:Button ID="AddButton" runat="server" Text="Add" OnClick="AddButton_Click" />
        <asp:Button ID="ModifyButton" runat="server" Text="Modify" OnClick="ModifyButton_Click" />
        <asp:Button ID="DeleteButton" runat="server" Text="Delete" OnClick="DeleteButton_Click" />
    </p>
</asp:Content>
