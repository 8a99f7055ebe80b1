<%@ Page Language="C#" %>
<%@ Register Assembly="_59UploadControl" Namespace="_59UploadControl" TagPrefix="up" %>
<script runat="server">
    void Uploaded(FileList files)
    {
        foreach (UploadFile file in files)
            Result.Text += Server.HtmlEncode(file.FileName + " | " + file.FileFullPath + " | " + file.ID) + "<br/>";
        Result.Text += "Text: " + Server.HtmlEncode(Note.Text);
    }
</script>
<html>
<body>
    <form runat="server">
        <up:_59Upload ID="Upload" runat="server" FileNums="2" OnUploadComplete="Uploaded" />
        <asp:TextBox ID="Note" runat="server" />
        <asp:Button ID="Send" runat="server" Text="Upload" />
        <p><asp:Literal ID="Result" runat="server" /></p>
    </form>
</body>
</html>
