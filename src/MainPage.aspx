<%@ Page Language="C#" %>
<!DOCTYPE html>
<html>
<head><meta charset="utf-8" /><title>主畫面</title></head>
<body>
    <p>主畫面: 您沒有此作業 (<%= HttpUtility.HtmlEncode(Request.QueryString["Sel"]) %>) 的權限。</p>
    <a href="Login.aspx">登入</a>
</body>
</html>
