<%@ Page Language="C#" %>
<%@ Register Assembly="_59UploadControl" Namespace="_59UploadControl" TagPrefix="up" %>
<html>
<body>
    <form runat="server">
        <up:_59Upload ID="Upload" runat="server" MaxRequestLength="1" FileNums="1" FileTypes=".txt" />
    </form>
</body>
</html>
