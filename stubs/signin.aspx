<%-- Stand-in for the hospital application's sign-in, which is not part of this project: it keeps
     the user code and hospital code in the session and goes on to the bill. It checks nothing. --%>
<%@ Page Language="C#" %>
<%
    if (Request.HttpMethod == "POST")
    {
        Session["UserCode"] = Request.Form["UserCode"];
        Session["HoCode"] = Request.Form["HoCode"];
        Response.Redirect("~/src/consolidatebill.aspx");
    }
%>
<!DOCTYPE html>
<html>
<head><title>Sign in</title></head>
<body>
    <form method="post">
        User code <input name="UserCode" />
        Hospital code <input name="HoCode" />
        <button type="submit">Sign in</button>
    </form>
</body>
</html>
