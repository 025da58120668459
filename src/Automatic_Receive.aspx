<%@ Page Language="C#" Inherits="Automtatic_Receive.InboxReceiver" %>
<html>
<body>
    <form id="form1" runat="server">
        <asp:Label ID="Label1" runat="server" Text="دريافت پيامك" /><br />
        <asp:Label ID="Label2" runat="server" Text="شماره فرستنده" />
        <asp:TextBox ID="txtsendernumber" runat="server" /><br />
        <asp:Label ID="Label3" runat="server" Text="متن پيام" />
        <asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" /><br />
        <asp:Label ID="lblError" runat="server" />
    </form>
</body>
</html>
