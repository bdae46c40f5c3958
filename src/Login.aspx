<%@ Page Language="C#" %>
<%@ Import Namespace="System.Linq" %>
<script runat="server">
    protected void btnLogin_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();
        mainlib.WcfCAPTCHA md5 = new mainlib.WcfCAPTCHA() { PUBLICKEY = "CAPTCHA_KEY_PLACEHOLDER", MIXKEY = txtPasswd.Text };
        string pwd_md5 = smf.GetCAPTCHA(md5);
        using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
        {
            dblib.SYS_userdat user = pms.SYS_userdat.FirstOrDefault(a => a.USER_ID == txtUserId.Text && pwd_md5.Length > 0 && a.USER_PASSWD == pwd_md5);
            if (user == null)
            {
                labMesg.Text = "帳號或密碼錯誤";
                return;
            }
            Session["LoginUserId"] = user.USER_ID;
            Session["LoginUserName"] = user.USER_NAME;
        }
        Response.Redirect("SYS_MenuUser.aspx?Sel=SYS_MenuUser");
    }
</script>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>登入</title></head>
<body>
    <form id="form1" runat="server">
        帳號 <asp:TextBox ID="txtUserId" runat="server" />
        密碼 <asp:TextBox ID="txtPasswd" runat="server" TextMode="Password" />
        <asp:Button ID="btnLogin" runat="server" Text="登入" OnClick="btnLogin_Click" />
        <asp:Label ID="labMesg" runat="server" ForeColor="Red" />
    </form>
</body>
</html>
