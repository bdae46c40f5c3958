#pragma warning disable 1591
#pragma warning disable 0108

using System.Web;
using System.Web.Caching;
using System.Web.Compilation;
using System.Web.DynamicData;
using System.Web.SessionState;
using System.Web.Security;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


/// <summary>
///SYS_MenuUser 的原始碼類別
///</summary>
public partial class SYS_MenuUser : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    
    /// <summary>
    ///ASPxHyperLink1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxHyperLink ASPxHyperLink1;
    
    /// <summary>
    ///ASPxHyperLink2 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxHyperLink ASPxHyperLink2;
    
    /// <summary>
    ///ASPxGridView1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxGridView.ASPxGridView ASPxGridView1;
    
    /// <summary>
    ///ASPxPanel1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxPanel.ASPxPanel ASPxPanel1;
    
    /// <summary>
    ///ASPxTextBox4 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxTextBox ASPxTextBox4;
    
    /// <summary>
    ///FileUpload1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.FileUpload FileUpload1;
    
    /// <summary>
    ///btnFileUpload 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxButton btnFileUpload;
    
    /// <summary>
    ///ASPxButton2 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton2;
    
    /// <summary>
    ///ASPxButton3 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxEditors.ASPxButton ASPxButton3;
    
    /// <summary>
    ///ASPxPanel2 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxPanel.ASPxPanel ASPxPanel2;
    
    /// <summary>
    ///ASPxPopupControl1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxPopupControl.ASPxPopupControl ASPxPopupControl1;
    
    /// <summary>
    ///EntityDataSource1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource EntityDataSource1;
    
    /// <summary>
    ///edsSYS_dept 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource edsSYS_dept;
    
    /// <summary>
    ///edsSYS_usedlevel 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource edsSYS_usedlevel;
    
    /// <summary>
    ///EntityDataSource4 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource EntityDataSource4;
    
    /// <summary>
    ///EntityDataSource5 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource EntityDataSource5;
    
    /// <summary>
    ///edsPOS_storedat 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource edsPOS_storedat;
    
    /// <summary>
    ///SqlDataSource1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.SqlDataSource SqlDataSource1;
    
    /// <summary>
    ///edsSYS_YNflag 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource edsSYS_YNflag;
    
    /// <summary>
    ///edsLINE_clientdoc 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::System.Web.UI.WebControls.EntityDataSource edsLINE_clientdoc;
    
    /// <summary>
    ///ASPxPageControl1 控制項。
    ///</summary>
    /// <remarks>
    ///自動產生的欄位。
    ///若要進行修改，請將欄位宣告從設計工具檔移到程式碼後置檔。
    ///</remarks>
    protected global::DevExpress.Web.ASPxTabControl.ASPxPageControl ASPxPageControl1;
    
    /// <summary>
    ///Profile 屬性。
    ///</summary>
    protected new System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    
    /// <summary>
    ///ApplicationInstance 屬性。
    ///</summary>
    protected global::ASP.global_asax ApplicationInstance {
        get {
            return ((global::ASP.global_asax)(this.Context.ApplicationInstance));
        }
    }
}

#pragma warning restore 1591
