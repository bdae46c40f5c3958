namespace ASP
{
    /// <summary>
    ///應用程式類別 (Global.asax)
    ///</summary>
    public class global_asax : System.Web.HttpApplication
    {
    }
}
