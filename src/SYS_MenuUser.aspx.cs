/*
 * Maintains user account rows in a master DevExpress grid (ASPxGridView1), with a nested detail
 * grid (ASPxGridView2) listing the menu entries of the focused user. On first load it sends users
 * without access back to the main page. On postbacks the focused master row's USER_ID is pushed
 * into EntityDataSource5 so the detail grid shows that user's entries. Grid events fill defaults,
 * copy values from templated combo boxes and a check box list into NewValues, validate, and
 * replace a new or changed password with the result of smf.GetCAPTCHA before saving. Cell-prepared
 * handlers turn stored codes into display labels and preselect template editors. Other handlers
 * add a menu entry, upload an image, and record that image for the focused user; the recursive
 * FindControl<T> locates all of the controls that sit inside templates.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

public partial class SYS_MenuUser : System.Web.UI.Page
{
    /// <summary>
    /// Shared between ASPxGridView2_HtmlDataCellPrepared calls: a PROC_NAME cell reloads it, and
    /// later PROC_TEXT and SYS_GROUP cells read whatever it last held, so those labels depend on
    /// PROC_NAME being prepared first in each row.
    /// </summary>
    dblib.cSYS_PROCDAT _SYS_PROCDAT = new dblib.cSYS_PROCDAT();
    /// <summary>
    /// Result codes for the image update in ASPxButton2_Click; retid starts at the failure value,
    /// so a call that yields no rows counts as a failure.
    /// </summary>
    int CONST_FAILURE = 1;
    int CONST_SUCCEED = 0;
    /// <summary>
    /// CONST_L1 is passed through Convert.ToInt16 to fill USER_PREM in the placeholder SYS_userdat
    /// objects that are built before a lookup and overwritten when a row is found.
    /// </summary>
    string CONST_L1 = "1";
    string CONST_L2 = "2";
    string CONST_L3 = "3";
    /// <summary>
    /// Passed as PUBLICKEY to WcfCAPTCHA on both the insert and the update path, with the entered
    /// password as MIXKEY, so both paths derive the stored password the same way.
    /// </summary>
    string CONST_CAPTCHA = "CAPTCHA_KEY_PLACEHOLDER";
      
    /// <summary>
    /// Searches the whole page tree from the Page root using the recursive static overload below.
    /// </summary>
    public T FindControl<T>(string id) where T : System.Web.UI.Control
    {
        return FindControl<T>(Page, id);
    }
    /// <summary>
    /// Depth-first search for a control of type T with the given ID, compared case-insensitively;
    /// returns the first match, or null when none is found.
    /// </summary>
    public static T FindControl<T>(Control startingControl, string id) where T : System.Web.UI.Control
    {
        // Stays null when the starting control has no children or nothing matches.
        T ret = default(T);

        int ctlCnt = startingControl.Controls.Count;
        // A leaf control ends the recursion at once and returns null.
        if (ctlCnt > 0)
        {
            for (int i = 0; i < ctlCnt; i++)
            {
                Control ctl = startingControl.Controls[i];
                // A control of type T is only compared by ID and is never searched inside. Looking
                // for "ASPxGridView2" from Page, ASPxGridView1 is itself an ASPxGridView, so it is
                // rejected and skipped, which is why callers start the detail-grid search at the
                // master grid.
                if (ctl is T)
                {
                    ret = startingControl.Controls[i] as T;
                    // ignoreCase is true, so "aspxgridview2" also matches "ASPxGridView2".
                    if (string.Compare(id, ret.ID, true) == 0)
                    {
                        break;
                    }
                    else
                    {
                        // Reset so that a wrong-ID control of type T is not returned if the loop
                        // ends here.
                        ret = default(T);
                    }
                }
                else
                {
                    // Recurses into children that are not of type T; the first non-null result
                    // stops the scan of the remaining siblings.
                    ret = FindControl<T>(ctl, id);
                    if (ret != null)
                    {
                        break;
                    }
                }
            }
        }
        return ret;
    }
    /// <summary>
    /// Shows a browser alert after the response loads; JavaScriptStringEncode escapes quotes and
    /// line breaks so the message cannot break the alert('...') literal.
    /// </summary>
    public void showAlert(string mesg)
    {
        ScriptManager.RegisterStartupScript(this, GetType(), "ALERT", "alert('" + HttpUtility.JavaScriptStringEncode(mesg) + "');", true);
    }
    /// <summary>
    /// First request: access check. Postback: rebinds the detail grid and sets which edit-form
    /// fields are visible.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();

        if (!Page.IsPostBack)
        {
            // Requires Session["LoginUserId"] to be set. A result of 0 from CheckUserMenu for this
            // user and the Sel query value counts as no access, and the user is sent back to
            // MainPage.aspx.
            if (smf.CheckUserMenu(Session["LoginUserId"].ToString(), Request.QueryString["Sel"]) == 0)
            {
                Response.Redirect("MainPage.aspx?Sel=SYS_MenuUser");
            }
        }
        else
        {
            // Runs on every postback, so the detail grid keeps showing the menu rows of whichever
            // master row is focused.
            DevExpress.Web.ASPxGridView.ASPxGridView gridMast = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
            if (gridMast != null)
            {
                // Searched from the master grid, because a search from the page would stop at the
                // master grid itself.
                DevExpress.Web.ASPxGridView.ASPxGridView gridDetail = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>(gridMast, "ASPxGridView2");
                if (gridDetail != null)
                {
                    // The EntityDataSource5 USER_ID parameter filters the detail rows; it must be
                    // set before DataBind or the detail grid binds with the previous user's id.
                    EntityDataSource5.WhereParameters["USER_ID"].DefaultValue = gridMast.GetRowValues(gridMast.FocusedRowIndex, "USER_ID").ToString();
                    gridDetail.DataBind();
                }
                // When an existing row is being edited, IMG and USER_PASSWD are shown. A new row
                // hides IMG, because the image is attached to an existing user through the upload
                // popup and ASPxButton2_Click.
                if (!gridMast.IsNewRowEditing)
                {
                    ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["IMG"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
                    ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["USER_PASSWD"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
                }
                else
                {
                    ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["IMG"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.False;
                    ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["USER_PASSWD"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
                }
            }
        }
    }

    /// <summary>
    /// Runs for each editor the edit form creates and decides which fields may be typed into.
    /// </summary>
    protected void ASPxGridView1_CellEditorInitialize(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewEditorEventArgs e)
    {
        string FieldName = e.Column.FieldName;

        DevExpress.Web.ASPxGridView.ASPxGridView masterView = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        // USER_ID becomes read-only with a gray background except while a new row is added, so an
        // existing account id cannot be changed. A sender that is not a grid is treated as editing
        // an existing row.
        if (masterView == null || !masterView.IsNewRowEditing)
        {
            if (FieldName == "USER_ID")
            {
                e.Editor.ReadOnly = true;
                e.Editor.BackColor = System.Drawing.Color.LightGray;
            }
        }
        // Audit fields are always read-only; RowInserting and RowUpdating fill them on the server.
        if (FieldName == "CREATE_ID" || FieldName == "CREATE_DT")
        {
            e.Editor.ReadOnly = true;
            e.Editor.BackColor = System.Drawing.Color.LightGray;
        }
    }
    /// <summary>
    /// Finishes the values of a new user before the grid's data source inserts them, and cancels
    /// the insert if the password cannot be derived.
    /// </summary>
    protected void ASPxGridView1_RowInserting(object sender, DevExpress.Web.Data.ASPxDataInsertingEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();
        DevExpress.Web.ASPxGridView.ASPxGridView masterView = sender as DevExpress.Web.ASPxGridView.ASPxGridView;

        // The record key comes from smf.GetNewID, not from the form.
        e.NewValues["MsgId"] = smf.GetNewID();
        // ISDBNULLT returns a string (its result is used with .Length elsewhere), so optional
        // fields reach the data source as strings and not as null.
        e.NewValues["USER_MEMO"] = smf.ISDBNULLT(e.NewValues["USER_MEMO"]);
        // CREATE_ID holds the logged-in user's display name from the session;
        // Session["LoginUserName"] must be set.
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        // Stored as text; HH is the 24-hour clock, so 2 pm gives "14".
        e.NewValues["CREATE_DT"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        e.NewValues["TEL1"] = smf.ISDBNULLT(e.NewValues["TEL1"]);
        e.NewValues["TEL2"] = smf.ISDBNULLT(e.NewValues["TEL2"]);
        e.NewValues["EMAIL"] = smf.ISDBNULLT(e.NewValues["EMAIL"]);
        e.NewValues["IMG"] = smf.ISDBNULLT(e.NewValues["IMG"]);

        // These columns use templated combo boxes, so their values are read from the template
        // controls and override what the grid collected. Each combo needs a selected item;
        // InitNewRow selects index 0 in every one.
        DevExpress.Web.ASPxGridView.GridViewDataColumn column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["NO_STORE"];
        var cbNO_STORE = masterView.FindEditRowCellTemplateControl(column, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_PREM"];
        var cbUSER_PREM = masterView.FindEditRowCellTemplateControl(column, "cbUSER_PREM") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["USER_PREM"] = cbUSER_PREM.SelectedItem.Value.ToString();

        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["CANCEL"];
        var cbCANCEL = masterView.FindEditRowCellTemplateControl(column, "cbCANCEL") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["CANCEL"] = cbCANCEL.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_DEPT"];
        var cbUSER_DEPT = masterView.FindEditRowCellTemplateControl(column, "cbUSER_DEPT") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["USER_DEPT"] = cbUSER_DEPT.SelectedItem.Value.ToString();

        // The check box list stores selected client ids as one comma-separated string.
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["Client_ID"];
        var cblClient_ID = masterView.FindEditRowCellTemplateControl(column, "ASPxCheckBoxList1") as DevExpress.Web.ASPxEditors.ASPxCheckBoxList;
        // A list with no items stores an empty string.
        if (cblClient_ID.Items.Count > 0)
        {
            string Checkvalue = string.Empty;
        
            // Each checked value is appended with a trailing comma: with items A, B and C and only
            // A and C checked, the result is "A,C,".
            for (int i = 0; i < cblClient_ID.Items.Count; i++)
            {
                if (cblClient_ID.Items[i].Selected)
                {
                    Checkvalue += string.Format("{0},", cblClient_ID.Items[i].Value);
                }
            }
            // Nothing checked also stores an empty string.
            if (Checkvalue.Length > 0)
            {
                e.NewValues["Client_ID"] = Checkvalue;
            }
            else
            {
                e.NewValues["Client_ID"] = "";
            }
        }
        else
        {
            e.NewValues["Client_ID"] = "";
        }

        // The stored password is whatever smf.GetCAPTCHA returns for the constant key and the
        // entered password; RowValidating has already made sure the password is not empty.
        mainlib.WcfCAPTCHA md5 = new mainlib.WcfCAPTCHA();
        md5.PUBLICKEY = CONST_CAPTCHA;
        md5.MIXKEY = e.NewValues["USER_PASSWD"].ToString();
        string pwd_md5 = smf.GetCAPTCHA(md5);
        // An empty result means no usable password, so the user is alerted and e.Cancel stops the
        // insert.
        if (pwd_md5.Length == 0)
        {
            showAlert("產生驗證碼錯誤。");
            e.Cancel = true;
            return;
        }
        // Replaces the plain entry only after the check above passes.
        e.NewValues["USER_PASSWD"] = pwd_md5;
    }
    /// <summary>
    /// Fills the edit form of a new row with defaults before it is shown.
    /// </summary>
    protected void ASPxGridView1_InitNewRow(object sender, DevExpress.Web.Data.ASPxDataInitNewRowEventArgs e)
    {
        DevExpress.Web.ASPxGridView.ASPxGridView masterView = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        mainlib.mainfunc smf = new mainlib.mainfunc();

        ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["IMG"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.False;
        ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["USER_PASSWD"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

        // Every field gets a value first, so the edit form never opens with missing keys in
        // NewValues.
        e.NewValues["MsgId"] = smf.GetNewID();
        e.NewValues["USER_ID"] = "";
        // New accounts start with the password "0000" unless the user types another one;
        // RowInserting replaces it with the GetCAPTCHA result.
        e.NewValues["USER_PASSWD"] = "0000";
        e.NewValues["USER_NAME"] = "";
        e.NewValues["USER_DEPT"] = "";
        e.NewValues["USER_MEMO"] = "";
        e.NewValues["USER_PREM"] = "";
        // Audit values are shown read-only in the form (see CellEditorInitialize), and
        // RowInserting sets them again when the row is saved.
        e.NewValues["CREATE_ID"] = Session["LoginUserName"].ToString();
        e.NewValues["CREATE_DT"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        e.NewValues["CANCEL"] = "";
        e.NewValues["TEL1"] = "";
        e.NewValues["TEL2"] = "";
        e.NewValues["EMAIL"] = "";
        e.NewValues["IMG"] = "";
        e.NewValues["Client_ID"] = "";

        // Each template combo is set to its first item, and that item's value is copied into
        // NewValues so the form and the values agree. Every combo therefore needs at least one
        // item, or SelectedItem is null.
        DevExpress.Web.ASPxGridView.GridViewDataColumn column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["NO_STORE"];
        var cbNO_STORE = masterView.FindEditRowCellTemplateControl(column, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbNO_STORE.SelectedIndex = 0;
        e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_PREM"];
        var cbUSER_PREM = masterView.FindEditRowCellTemplateControl(column, "cbUSER_PREM") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbUSER_PREM.SelectedIndex = 0;
        e.NewValues["USER_PREM"] = cbUSER_PREM.SelectedItem.Value.ToString();

        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["CANCEL"];
        var cbCANCEL = masterView.FindEditRowCellTemplateControl(column, "cbCANCEL") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbCANCEL.SelectedIndex = 0;
        e.NewValues["CANCEL"] = cbCANCEL.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_DEPT"];
        var cbUSER_DEPT = masterView.FindEditRowCellTemplateControl(column, "cbUSER_DEPT") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        cbUSER_DEPT.SelectedIndex = 0;
        e.NewValues["USER_DEPT"] = cbUSER_DEPT.SelectedItem.Value.ToString();
    }
    /// <summary>
    /// Checks required fields and duplicate account ids. A column error or a non-empty RowError
    /// makes the grid reject the row and keep the edit form open.
    /// </summary>
    protected void ASPxGridView1_RowValidating(object sender, DevExpress.Web.Data.ASPxDataValidationEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();

        bool isError = false;
        string ErrorText = "";

        // The new-row and edit cases need different rules: on edit USER_ID is read-only, so only
        // password and name are checked.
        if (ASPxGridView1.IsNewRowEditing)
        {
            // The duplicate check runs only when all three required fields are present; otherwise
            // each empty one gets its own column message.
            if (smf.ISDBNULLT(e.NewValues["USER_ID"]).Length == 0 ||
                smf.ISDBNULLT(e.NewValues["USER_PASSWD"]).Length == 0 ||
                smf.ISDBNULLT(e.NewValues["USER_NAME"]).Length == 0)
            {
                // Each missing field adds its column error and appends its label to ErrorText; for
                // example, a missing id and name add two labels in that order.
                if (smf.ISDBNULLT(e.NewValues["USER_ID"]).Length == 0)
                {
                    AddError(e.Errors, ASPxGridView1.Columns["USER_ID"], "請輸入帳號");
                    ErrorText += "(帳號)";
                    isError = true;
                }
                if (smf.ISDBNULLT(e.NewValues["USER_PASSWD"]).Length == 0)
                {
                    AddError(e.Errors, ASPxGridView1.Columns["USER_PASSWD"], "請輸入密碼");
                    ErrorText += "(密碼)";
                    isError = true;
                }
                if (smf.ISDBNULLT(e.NewValues["USER_NAME"]).Length == 0)
                {
                    AddError(e.Errors, ASPxGridView1.Columns["USER_NAME"], "請輸入名稱");
                    ErrorText += "(名稱)";
                    isError = true;
                }
            }
            else
            {
                // A short-lived entity context used only for the duplicate lookup and disposed by
                // the using block.
                using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
                {
                    try
                    {
                        // Only USER_ID matters here, as the query filter; the other fields are
                        // placeholders that the loop overwrites.
                        dblib.SYS_userdat pSYS = new dblib.SYS_userdat()
                        {
                            MsgId = "",
                            USER_ID = smf.ISDBNULLT(e.NewValues["USER_ID"]),
                            USER_PASSWD = "",
                            USER_NAME = "",
                            USER_DEPT = "",
                            USER_MEMO = "",
                            USER_PREM = Convert.ToInt16(CONST_L1),
                            CREATE_ID = "",
                            CREATE_DT = DateTime.Now,
                            NO_STORE = "",
                            CANCEL = "",
                            TEL1 = "",
                            TEL2 = "",
                            EMAIL = "",
                            IMG = "",
                            Client_ID = ""
                        };

                        // Counts the existing rows with the same USER_ID; any count above zero is
                        // a duplicate.
                        int totRec = 0;
                        var q = from a in pms.SYS_userdat
                                where (a.USER_ID == pSYS.USER_ID)
                                select a;

                        // The loop copies each matching row's fields into pSYS, but only totRec is
                        // read afterwards.
                        foreach (var v in q)
                        {
                            pSYS.MsgId = smf.ISDBNULLT(v.MsgId);
                            pSYS.USER_ID = smf.ISDBNULLT(v.USER_ID);
                            pSYS.USER_PASSWD = smf.ISDBNULLT(v.USER_PASSWD);
                            pSYS.USER_NAME = smf.ISDBNULLT(v.USER_NAME);
                            pSYS.USER_DEPT = smf.ISDBNULLT(v.USER_DEPT);
                            pSYS.USER_MEMO = smf.ISDBNULLT(v.USER_MEMO);
                            pSYS.USER_PREM = v.USER_PREM;
                            pSYS.CREATE_ID = smf.ISDBNULLT(v.CREATE_ID);
                            pSYS.CREATE_DT = Convert.ToDateTime(v.CREATE_DT);
                            pSYS.NO_STORE = smf.ISDBNULLT(v.NO_STORE);
                            pSYS.CANCEL = smf.ISDBNULLT(v.CANCEL);
                            pSYS.TEL1 = smf.ISDBNULLT(v.TEL1);
                            pSYS.TEL2 = smf.ISDBNULLT(v.TEL2);
                            pSYS.EMAIL = smf.ISDBNULLT(v.EMAIL);
                            pSYS.IMG = smf.ISDBNULLT(v.IMG);
                            pSYS.Client_ID = smf.ISDBNULLT(v.Client_ID);
                            
                            totRec += 1;
                        }
                        if (totRec > 0)
                        {
                            // The message includes the entered id so the user sees which account
                            // already exists.
                            AddError(e.Errors, ASPxGridView1.Columns["USER_ID"], string.Format("帳號{0}已存在", e.NewValues["USER_ID"].ToString()));
                            ErrorText += "(帳號)";
                            isError = true;
                        }
                    }
                    catch (Exception)
                    {
                        // A failed lookup blocks the insert without a column message, so RowError
                        // shows only the prefix.
                        isError = true;
                    }
                }
            }
        }
        else
        {
            // On edit the password field holds either the stored value or a new entry; either way
            // it must not be empty.
            if (smf.ISDBNULLT(e.NewValues["USER_PASSWD"]).Length == 0)
            {
                AddError(e.Errors, ASPxGridView1.Columns["USER_PASSWD"], "請輸入密碼");
                ErrorText += "(密碼)";
                isError = true;
            }
            if (smf.ISDBNULLT(e.NewValues["USER_NAME"]).Length == 0)
            {
                AddError(e.Errors, ASPxGridView1.Columns["USER_NAME"], "請輸入名稱");
                ErrorText += "(名稱)";
                isError = true;
            }
        }
        // RowError is a prefix for add or for change, followed by the collected labels, such as
        // one label for the id and one for the name when both are missing.
        if (isError)
        {
            // IsNewRowEditing picks which of the two prefixes is used.
            if (ASPxGridView1.IsNewRowEditing)
            {
                e.RowError = "新增錯誤" + ErrorText;
            }
            else
            {
                e.RowError = "修改錯誤" + ErrorText;
            }

            // Keeps the password and Client_ID editors visible when the rejected form is shown
            // again.
            DevExpress.Web.ASPxGridView.GridViewDataColumn column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)ASPxGridView1.Columns["USER_PASSWD"];
            column.EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;

            DevExpress.Web.ASPxGridView.GridViewDataColumn column1 = (DevExpress.Web.ASPxGridView.GridViewDataColumn)ASPxGridView1.Columns["Client_ID"];
            column1.EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        }
    }

    /// <summary>
    /// Records only the first message per column; a later message for the same column is dropped
    /// rather than overwriting it.
    /// </summary>
    void AddError(Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> errors, DevExpress.Web.ASPxGridView.GridViewColumn column, string errorText)
    {
        if (errors.ContainsKey(column)) return;
        errors[column] = errorText;
    }
    
    /// <summary>
    /// Keeps the focused row in step with the row whose detail was expanded or collapsed.
    /// </summary>
    protected void ASPxGridView1_DetailRowExpandedChanged(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewDetailRowEventArgs e)
    {
        DevExpress.Web.ASPxGridView.ASPxGridView gridMast = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
        if (gridMast != null)
        {
            // Page_Load, the menu-add button and the image handlers all read FocusedRowIndex, so
            // focusing here makes them act on this user.
            gridMast.FocusedRowIndex = e.VisibleIndex;
            DevExpress.Web.ASPxGridView.ASPxGridView gridDetail = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>(gridMast, "ASPxGridView2");
            if (gridDetail != null)
            {
                // Same filter-then-bind order as in Page_Load.
                EntityDataSource5.WhereParameters["USER_ID"].DefaultValue = gridMast.GetRowValues(gridMast.FocusedRowIndex, "USER_ID").ToString();
                gridDetail.DataBind();
            }
        }
    }
    /// <summary>
    /// Finishes the values of an edited user before the update is saved, and cancels the update if
    /// a changed password cannot be derived.
    /// </summary>
    protected void ASPxGridView1_RowUpdating(object sender, DevExpress.Web.Data.ASPxDataUpdatingEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();
        DevExpress.Web.ASPxGridView.ASPxGridView masterView = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        // Normalizes optional fields to strings, as on insert.
        e.NewValues["TEL1"] = smf.ISDBNULLT(e.NewValues["TEL1"]);
        e.NewValues["TEL2"] = smf.ISDBNULLT(e.NewValues["TEL2"]);
        e.NewValues["EMAIL"] = smf.ISDBNULLT(e.NewValues["EMAIL"]);
        e.NewValues["IMG"] = smf.ISDBNULLT(e.NewValues["IMG"]);
        // Client_ID is normalized here and is only replaced below when at least one box is
        // checked.
        e.NewValues["Client_ID"] = smf.ISDBNULLT(e.NewValues["Client_ID"]);

        // CREATE_DT is overwritten with the current time on each update, while CREATE_ID keeps its
        // value.
        e.NewValues["CREATE_DT"] = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");

        // Template combo values replace the grid's own values, as in RowInserting; each combo
        // needs a selected item.
        DevExpress.Web.ASPxGridView.GridViewDataColumn column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["NO_STORE"];
        var cbNO_STORE = masterView.FindEditRowCellTemplateControl(column, "cbNO_STORE") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["NO_STORE"] = cbNO_STORE.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_PREM"];
        var cbUSER_PREM = masterView.FindEditRowCellTemplateControl(column, "cbUSER_PREM") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["USER_PREM"] = cbUSER_PREM.SelectedItem.Value.ToString();

        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["CANCEL"];
        var cbCANCEL = masterView.FindEditRowCellTemplateControl(column, "cbCANCEL") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["CANCEL"] = cbCANCEL.SelectedItem.Value.ToString();
        
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["USER_DEPT"];
        var cbUSER_DEPT = masterView.FindEditRowCellTemplateControl(column, "cbUSER_DEPT") as DevExpress.Web.ASPxEditors.ASPxComboBox;
        e.NewValues["USER_DEPT"] = cbUSER_DEPT.SelectedItem.Value.ToString();

        // The value currently in the focused row is compared with the submitted one, which relies
        // on the focused row being the row under edit.
        string b_pwd = masterView.GetRowValues(masterView.FocusedRowIndex, "USER_PASSWD").ToString();
        string v_pwd = e.NewValues["USER_PASSWD"].ToString();

        // An unchanged password is already the stored derived value and is saved as is; deriving
        // it again would store a value derived from the derived one.
        if (v_pwd != b_pwd)
        {
            // A changed password goes through the same GetCAPTCHA call, key and MIXKEY as on
            // insert.
            mainlib.WcfCAPTCHA md5 = new mainlib.WcfCAPTCHA();
            md5.PUBLICKEY = CONST_CAPTCHA;
            md5.MIXKEY = e.NewValues["USER_PASSWD"].ToString();
            string md5_pwd = smf.GetCAPTCHA(md5);
            // An empty result cancels the update with an alert, and the old password stays in
            // place.
            if (md5_pwd.Length == 0)
            {
                showAlert("產生驗證碼錯誤。");
                e.Cancel = true;
                return;
            }
            // Replaces the plain entry only after the check above passes.
            e.NewValues["USER_PASSWD"] = md5_pwd;
        }

        // IMG is taken from the text of the edit-template hyperlink, which ASPxHyperLink2_Load and
        // ASPxButton2_Click set to the current image file name.
        DevExpress.Web.ASPxGridView.GridViewDataColumn column2 = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["IMG"];
        var linkIMG = masterView.FindEditRowCellTemplateControl(column2, "ASPxHyperLink2") as DevExpress.Web.ASPxEditors.ASPxHyperLink;
        e.NewValues["IMG"] = linkIMG.Text;

        // Rebuilds the comma-separated list of checked client ids, with a trailing comma, as on
        // insert.
        column = (DevExpress.Web.ASPxGridView.GridViewDataColumn)masterView.Columns["Client_ID"];
        var cblClient_ID = masterView.FindEditRowCellTemplateControl(column, "ASPxCheckBoxList1") as DevExpress.Web.ASPxEditors.ASPxCheckBoxList;
        if (cblClient_ID.Items.Count > 0)
        {
            string Checkvalue = string.Empty;

            for (int i = 0; i < cblClient_ID.Items.Count; i++)
            {
                if (cblClient_ID.Items[i].Selected)
                {
                    Checkvalue += string.Format("{0},", cblClient_ID.Items[i].Value);
                }
            }
            // When no box is checked, the value normalized above stays in NewValues.
            if (Checkvalue.Length > 0)
            {
                e.NewValues["Client_ID"] = Checkvalue;
            }
        }
    }
    /// <summary>
    /// Runs for each data cell the master grid renders: it turns stored codes into label text and
    /// preselects the matching item in the edit-form editors.
    /// </summary>
    protected void ASPxGridView1_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView masterView = sender as DevExpress.Web.ASPxGridView.ASPxGridView;
        if (masterView != null)
        {
            // Permission level: the label text comes from smf.GetSYS_USEDLEVEL for the stored
            // code.
            if (e.DataColumn.FieldName == "USER_PREM")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel txt = masterView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labUSER_PREM") as DevExpress.Web.ASPxEditors.ASPxLabel;
                // FindRowCellTemplateControl returns the label in this row's template; the cast
                // yields null if the template has no such label.
                txt.Text = smf.GetSYS_USEDLEVEL(e.CellValue.ToString());
                
                // The combo is found by a recursive search of the whole grid, so it is the first
                // cbUSER_PREM in the tree, not one tied to this row.
                DevExpress.Web.ASPxEditors.ASPxComboBox cb = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(masterView, "cbUSER_PREM");
                if (cb != null)
                {
                    // A single-item combo is always set to that item, whatever the cell holds.
                    if (cb.Items.Count == 1)
                    {
                        cb.SelectedIndex = 0;
                    }
                    else
                    {
                        // Otherwise the first item whose value, as a string, equals the cell value
                        // is selected; when none match, the current selection is kept.
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            string s = cb.Items[i].Value.ToString();
                            bool flag = false;
                            // Matches on exact text, so a code stored as "1" matches an item
                            // valued "1" but not " 1".
                            if (s.Equals(smf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cb.SelectedIndex = i;
                                flag = true;
                            }
                            // flag only marks a match so the loop can stop at the first one.
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Store code: the label shows the store name, looked up by code.
            if (e.DataColumn.FieldName == "NO_STORE")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel txt = masterView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labNO_STORE") as DevExpress.Web.ASPxEditors.ASPxLabel;

               dblib.cPOS_NM_STORE _cPOS_NM_STORE = new dblib.cPOS_NM_STORE();
               _cPOS_NM_STORE.MsgId = "";
               // Only NO_STORE is used as the lookup key; the other fields are set to empty before
               // the call.
               _cPOS_NM_STORE.NO_STORE = smf.ISDBNULLT(e.CellValue.ToString());
               _cPOS_NM_STORE.NM_STORE = "";
               _cPOS_NM_STORE.KEY_TEXT = "";
               // The returned object replaces the request object, and its NM_STORE becomes the
               // label text.
               _cPOS_NM_STORE = smf.GetPOS_NM_STORE(_cPOS_NM_STORE);
               txt.Text = _cPOS_NM_STORE.NM_STORE;

                // Same preselection rule as for USER_PREM, applied to cbNO_STORE.
                DevExpress.Web.ASPxEditors.ASPxComboBox cb = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(masterView, "cbNO_STORE");
                if (cb != null)
                {
                    if (cb.Items.Count == 1)
                    {
                        cb.SelectedIndex = 0;
                    }
                    else
                    {
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            string s = cb.Items[i].Value.ToString();
                            bool flag = false;
                            if (s.Equals(smf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cb.SelectedIndex = i;
                                flag = true;
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // Department has no label here; only its combo is preselected, by the same rule.
            if (e.DataColumn.FieldName == "USER_DEPT")
            {
                DevExpress.Web.ASPxEditors.ASPxComboBox cb = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(masterView, "cbUSER_DEPT");
                if (cb != null)
                {
                    if (cb.Items.Count == 1)
                    {
                        cb.SelectedIndex = 0;
                    }
                    else
                    {
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            string s = cb.Items[i].Value.ToString();
                            bool flag = false;
                            if (s.Equals(smf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cb.SelectedIndex = i;
                                flag = true;
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            // The CANCEL label text comes from smf.GetSYS_YNflag for the stored flag.
            if (e.DataColumn.FieldName == "CANCEL")
            {
                DevExpress.Web.ASPxEditors.ASPxLabel txt = masterView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labCANCEL") as DevExpress.Web.ASPxEditors.ASPxLabel;
                // Converts the stored flag to its display text.
                txt.Text = smf.GetSYS_YNflag(e.CellValue.ToString());

                DevExpress.Web.ASPxEditors.ASPxComboBox cb = FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>(masterView, "cbCANCEL");
                if (cb != null)
                {
                    if (cb.Items.Count == 1)
                    {
                        cb.SelectedIndex = 0;
                    }
                    else
                    {
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            string s = cb.Items[i].Value.ToString();
                            bool flag = false;
                            if (s.Equals(smf.ISDBNULLT(e.CellValue.ToString())))
                            {
                                cb.SelectedIndex = i;
                                flag = true;
                            }
                            if (flag)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Client ids: shows the names of linked clients and ticks the matching boxes in the
            // template check box list.
            if (e.DataColumn.FieldName == "Client_ID")
            {
                // A null, empty or blank value takes the else branch, which clears both the label
                // and the boxes.
                if (smf.ISDBNULLT(e.CellValue).Trim().Length > 0)
                {
                    string ClientName = string.Empty;

                    // Stored values end with a comma, so "A,C," splits into "A", "C" and an empty
                    // final piece, which is also looked up.
                    string[] Client_List = e.CellValue.ToString().Split(new char[] { ',' });
                    foreach (string Str in Client_List)
                    {
                        // Each id opens its own entity context, so a row with three ids makes
                        // three separate queries.
                        using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
                        {
                            try
                            {
                                // Only Client_ID is set, as the query filter; the loop below fills
                                // the other fields from the matching row.
                                dblib.LINE_clientdoc pLINE = new dblib.LINE_clientdoc()
                                {
                                    Client_ID = Str
                                };
                                var q = from a in pms.LINE_clientdoc
                                        where (a.Client_ID == pLINE.Client_ID)
                                        select a;

                                // With several matches, the last row's values remain.
                                foreach (var v in q)
                                {
                                    pLINE.Client_ID = smf.ISDBNULLT(v.Client_ID);
                                    pLINE.Client_Secret = smf.ISDBNULLT(v.Client_Secret);
                                    pLINE.Client_NAME = smf.ISDBNULLT(v.Client_NAME);
                                    pLINE.REMARK = smf.ISDBNULLT(v.REMARK);
                                    pLINE.CREATE_ID = smf.ISDBNULLT(v.CREATE_ID);
                                    pLINE.CREATE_DT = Convert.ToDateTime(v.CREATE_DT);
                                }
                                // A client's name is listed only when a Client_Secret value was
                                // found for it; each listed name is followed by a comma.
                                if (pLINE.Client_Secret.Length > 0)
                                {
                                    ClientName += string.Format("{0},", pLINE.Client_NAME);
                                }
                            }
                            catch(Exception TX)
                            {
                                // Any exception in the lookup is caught, and that id adds nothing
                                // to the label.
                                TX.ToString();
                            }
                        }
                    }
                    // The label shows the names joined with trailing commas, such as
                    // "Name1,Name2,".
                    DevExpress.Web.ASPxEditors.ASPxLabel txt = masterView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labClient_ID") as DevExpress.Web.ASPxEditors.ASPxLabel;
                    txt.Text = ClientName;

                    // As with the combos, this is the first check box list in the grid's tree.
                    DevExpress.Web.ASPxEditors.ASPxCheckBoxList cb = FindControl<DevExpress.Web.ASPxEditors.ASPxCheckBoxList>(masterView, "ASPxCheckBoxList1");
                    if (cb != null && cb.Items.Count > 0)
                    {
                        // Clears all boxes first so ticks left over from a previous row do not
                        // remain.
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            cb.Items[i].Selected = false;
                        }

                        // Checks each box whose value equals any piece of the stored list.
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            string[] Check_List = e.CellValue.ToString().Split(new char[] { ',' });
                            foreach (string Str in Check_List)
                            {
                                // string.Equals(object) is true only when the item value is a
                                // string with the same text.
                                if (Str.Equals(cb.Items[i].Value))
                                {
                                    cb.Items[i].Selected = true;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Empty value: blank label and no boxes ticked.
                    DevExpress.Web.ASPxEditors.ASPxLabel txt = masterView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labClient_ID") as DevExpress.Web.ASPxEditors.ASPxLabel;
                    txt.Text = "";

                    DevExpress.Web.ASPxEditors.ASPxCheckBoxList cb = FindControl<DevExpress.Web.ASPxEditors.ASPxCheckBoxList>(masterView, "ASPxCheckBoxList1");
                    if (cb != null && cb.Items.Count > 0)
                    {
                        for (int i = 0; i < cb.Items.Count; i++)
                        {
                            cb.Items[i].Selected = false;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Fills the detail grid's PROC_TEXT and SYS_GROUP labels from the data that smf.GetProcText
    /// returns for the row's PROC_NAME.
    /// </summary>
    protected void ASPxGridView2_HtmlDataCellPrepared(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableDataCellEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();

        // The cell event comes from the nested grid, so the detail grid is found through the
        // master grid.
        DevExpress.Web.ASPxGridView.ASPxGridView masterView = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
        if (masterView != null)
        {
            DevExpress.Web.ASPxGridView.ASPxGridView detailView = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>(masterView, "ASPxGridView2");
            if (detailView != null)
            {
                // Loads the data into the shared _SYS_PROCDAT field, which the later cells in this
                // row read.
                if (e.DataColumn.FieldName == "PROC_NAME")
                {
                    _SYS_PROCDAT = smf.GetProcText(e.CellValue.ToString());
                }
                // Reads the shared field instead of this cell's value, so it shows data for the
                // most recently prepared PROC_NAME.
                if (e.DataColumn.FieldName == "PROC_TEXT")
                {
                    DevExpress.Web.ASPxEditors.ASPxLabel txt = detailView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labPROC_TEXT") as DevExpress.Web.ASPxEditors.ASPxLabel;
                    txt.Text = _SYS_PROCDAT.PROC_TEXT;
                }
                if (e.DataColumn.FieldName == "SYS_GROUP")
                {
                    DevExpress.Web.ASPxEditors.ASPxLabel txt = detailView.FindRowCellTemplateControl(e.VisibleIndex, e.DataColumn, "labSYS_GROUP") as DevExpress.Web.ASPxEditors.ASPxLabel;
                    txt.Text = _SYS_PROCDAT.SYS_GROUP;
                }
            }
        }
    }
    /// <summary>
    /// After a user row is deleted, passes the deleted USER_ID to smf.SYS_MENUUPD2.
    /// </summary>
    protected void ASPxGridView1_RowDeleted(object sender, DevExpress.Web.Data.ASPxDataDeletedEventArgs e)
    {
        using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
        {
            mainlib.mainfunc smf = new mainlib.mainfunc();
            try
            {
                // e.Values holds the deleted row's values. Any exception here is caught and
                // discarded, so the delete itself still counts as done.
                smf.SYS_MENUUPD2(e.Values["USER_ID"].ToString());
            }
            catch (Exception e1) { e1.ToString(); }
        }
    }

    /// <summary>
    /// Adds a hover highlight to master-grid data rows.
    /// </summary>
    protected void ASPxGridView1_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e)
    {
        // Header, group and other non-data rows keep their normal look.
        if (e.RowType != DevExpress.Web.ASPxGridView.GridViewRowType.Data)
            return;
        // The row's old background is kept in the page-level script variable defcolor on mouseover
        // and put back on mouseout.
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }


    /// <summary>
    /// Adds the process chosen in ASPxComboBox3 to the focused user's menu, refuses duplicates, and
    /// rebinds the detail grid in every outcome except an exception.
    /// </summary>
    protected void ASPxComboBox3_ButtonClick(object source, DevExpress.Web.ASPxEditors.ButtonEditClickEventArgs e)
    {
        using (dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities())
        {
            mainlib.mainfunc smf = new mainlib.mainfunc();
            dblib.SYS_usermenu pSYS = new dblib.SYS_usermenu();

            // The detail grid and the status label are searched for inside the master grid.
            DevExpress.Web.ASPxGridView.ASPxGridView masterView = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");
            DevExpress.Web.ASPxGridView.ASPxGridView detailView = FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>(masterView, "ASPxGridView2");
            DevExpress.Web.ASPxEditors.ASPxLabel txt = FindControl<DevExpress.Web.ASPxEditors.ASPxLabel>(masterView, "ASPxLabel1");
            string ErrMesg = string.Empty;
            try
            {
                pSYS.MsgId = smf.GetNewID();
                // The new entry goes to the focused master row; DetailRowExpandedChanged focuses
                // the row whose detail was opened.
                pSYS.USER_ID = masterView.GetRowValues(masterView.FocusedRowIndex, "USER_ID").ToString();

                DevExpress.Web.ASPxEditors.ASPxComboBox cb = this.FindControl<DevExpress.Web.ASPxEditors.ASPxComboBox>("ASPxComboBox3");
                // No process chosen: message in the label, detail rebound, alert shown, nothing
                // saved.
                if (cb.Text.Length == 0)
                {
                    ErrMesg = "請先選取作業名稱";
                    txt.Text = ErrMesg;
                    if (detailView != null)
                    {
                        // The detail grid is rebound even on error, so it keeps showing this
                        // user's entries.
                        EntityDataSource5.WhereParameters["USER_ID"].DefaultValue = pSYS.USER_ID;
                        detailView.DataBind();
                    }
                    showAlert(ErrMesg);
                    return;
                }
                // The combo text is stored as PROC_NAME and is also the key passed to GetProcText.
                pSYS.PROC_NAME = cb.Text;

                // PROC_TEXT is copied from the process data at the time of insert.
                dblib.cSYS_PROCDAT cSYS = smf.GetProcText(cb.Text);
                pSYS.PROC_TEXT = cSYS.PROC_TEXT;

                // A count above zero means the user already has this process; Page_Load uses a
                // result of zero from the same call to mean no access.
                if (smf.CheckUserMenu(pSYS.USER_ID, pSYS.PROC_NAME) > 0)
                {
                    ErrMesg = string.Format("作業已存在 ({0})", pSYS.PROC_NAME);
                    txt.Text = ErrMesg;
                    if (detailView != null)
                    {
                        EntityDataSource5.WhereParameters["USER_ID"].DefaultValue = pSYS.USER_ID;
                        detailView.DataBind();
                    }
                    showAlert(ErrMesg);
                    return;
                }

                // Saved only after both checks pass, with the new MsgId from GetNewID.
                pms.AddToSYS_usermenu(pSYS);
                pms.SaveChanges();

                // Rebinding after SaveChanges lets the new entry appear in the detail grid.
                if (detailView != null)
                {
                    EntityDataSource5.WhereParameters["USER_ID"].DefaultValue = pSYS.USER_ID;
                    detailView.DataBind();
                }
                // On success the label text and the alert carry the same message.
                txt.Text = "新增作業成功";
                showAlert("新增作業成功");
            }
            catch (Exception e1)
            {
                // The label gets the full exception text while the alert gives only a short
                // failure message.
                txt.Text = "新增作業失敗(" + e1.ToString() + ")";
                showAlert("新增作業失敗");
            }
        }
    }
    protected void ASPxGridView2_HtmlRowCreated(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewTableRowEventArgs e)
    {
        if (e.RowType != DevExpress.Web.ASPxGridView.GridViewRowType.Data)
            return;
        e.Row.Attributes.Add("onmouseover", "defcolor=this.style.backgroundColor;this.style.backgroundColor='#FFBB33';");
        e.Row.Attributes.Add("onmouseout", "this.style.backgroundColor=defcolor;");
    }
    /// <summary>
    /// Replaces the default header-filter values of the NO_STORE column with one entry per store
    /// name, each filtering by that store's code.
    /// </summary>
    protected void ASPxGridView1_HeaderFilterFillItems(object sender, DevExpress.Web.ASPxGridView.ASPxGridViewHeaderFilterEventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();
        dblib.cPOS_NM_STORE _cPOS_NM_STORE = new dblib.cPOS_NM_STORE();

        // Other columns keep the grid's default filter values.
        if (e.Column.FieldName == "NO_STORE")
        {
            // Cleared first so that only the store names added below are offered.
            e.Values.Clear();
            
            DataView dvk = new DataView();
            // SqlDataSource1's query is overwritten here on each call, and its parameters are
            // cleared to match the query, which takes none.
            SqlDataSource1.SelectCommand = "select NM_STORE from dbo.POS_storedat order by NO_STORE";
            SqlDataSource1.SelectParameters.Clear();
            // The cast assumes the data source returns a DataView; its DataSourceMode must stay at
            // its default.
            dvk = (DataView)SqlDataSource1.Select(DataSourceSelectArguments.Empty);

            if (dvk.Count > 0)
            {
                DataTable dtk = dvk.ToTable();
                // Each row holds one NM_STORE value, so the inner loop adds one filter value per
                // store.
                foreach (DataRow dr in dtk.Rows)
                {
                    // The query selects only NM_STORE, so this loop runs once per row.
                    foreach (DataColumn dc in dtk.Columns)
                    {
                        _cPOS_NM_STORE.MsgId = "";
                        _cPOS_NM_STORE.NO_STORE = "";
                        _cPOS_NM_STORE.NM_STORE = smf.ISDBNULLT(string.Format("{0}", dr[dc].ToString()));
                        _cPOS_NM_STORE.KEY_TEXT = "";
                        // Maps the store name back to its code; the reused object is reset before
                        // each call so the previous store's fields do not carry over.
                        _cPOS_NM_STORE = smf.GetPOS_NO_STORE(_cPOS_NM_STORE);

                        // The filter shows the name but filters on the code: a store named X with
                        // code 001 gives the criterion [NO_STORE] = '001'.
                        e.AddValue(string.Format("{0}", dr[dc].ToString()), string.Empty,
                                   string.Format("[NO_STORE] = '{0}'", _cPOS_NM_STORE.NO_STORE));
                    }
                }
            }
        }
    }
    /// <summary>
    /// Shows IMG and USER_PASSWD for editing an existing row and collapses all expanded detail
    /// rows, so no detail grid is open while the edit form is shown.
    /// </summary>
    protected void ASPxGridView1_StartRowEditing(object sender, DevExpress.Web.Data.ASPxStartRowEditingEventArgs e)
    {
        ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["IMG"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        ((DevExpress.Web.ASPxGridView.GridViewDataColumn)this.ASPxGridView1.Columns["USER_PASSWD"]).EditFormSettings.Visible = DevExpress.Utils.DefaultBoolean.True;
        ((DevExpress.Web.ASPxGridView.ASPxGridView)sender).DetailRows.CollapseAllRows();
    }
    /// <summary>
    /// Saves the image file name held in ASPxTextBox4, which btnFileUpload_Click sets after an
    /// upload, to the focused user, then refreshes the preview hyperlink.
    /// </summary>
    protected void ASPxButton2_Click(object sender, EventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();
        DevExpress.Web.ASPxGridView.ASPxGridView masterView = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");

        // Without an uploaded file name there is nothing to save.
        if (ASPxTextBox4.Text.Length == 0)
        {
            showAlert("請先上傳圖片。");
            return;
        }
        // The image is attached to the focused master row.
        string USER_ID = masterView.GetRowValues(masterView.FocusedRowIndex, "USER_ID").ToString();

        dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities();
        using (pms)
        {
            // Starts at the failure code; the result rows, if any, overwrite it.
            string retid = CONST_FAILURE.ToString();
            try
            {
                // Calls the model's SYS_圖像檔更新 function with the user id and file name; each result
                // row's value is read below.
                var q = pms.SYS_圖像檔更新(USER_ID, ASPxTextBox4.Text).Select(a => new { RESULT = a });
                foreach (var v in q)
                {
                    // The last row's value is kept; a null value throws, and the outer catch shows
                    // failure alert 2.
                    retid = v.RESULT.Value.ToString();
                }
                // Only a result equal to CONST_SUCCEED (0) counts as success; any other number
                // shows failure alert 1.
                if (Convert.ToInt32(retid) == CONST_SUCCEED)
                {
                    // Placeholder object whose fields the query loop overwrites with the saved
                    // row, including the new IMG.
                    dblib.SYS_userdat pSYS = new dblib.SYS_userdat()
                    {
                        MsgId = "",
                        USER_ID = USER_ID,
                        USER_PASSWD = "",
                        USER_NAME = "",
                        USER_DEPT = "",
                        USER_MEMO = "",
                        USER_PREM = Convert.ToInt16(CONST_L1),
                        TEL1 = "",
                        TEL2 = "",
                        EMAIL = "",
                        CREATE_ID = "",
                        CREATE_DT = DateTime.Today,
                        IMG = ""
                    };
                    try
                    {
                        var q1 = from a in pms.SYS_userdat
                                 where (a.USER_ID == pSYS.USER_ID)
                                 select a;

                        foreach (var v1 in q1)
                        {
                            pSYS.MsgId = smf.ISDBNULLT(v1.MsgId);
                            pSYS.USER_ID = smf.ISDBNULLT(v1.USER_ID);
                            pSYS.USER_PASSWD = smf.ISDBNULLT(v1.USER_PASSWD);
                            pSYS.USER_NAME = smf.ISDBNULLT(v1.USER_NAME);
                            pSYS.USER_DEPT = smf.ISDBNULLT(v1.USER_DEPT);
                            pSYS.USER_MEMO = smf.ISDBNULLT(v1.USER_MEMO);
                            pSYS.USER_PREM = v1.USER_PREM;
                            pSYS.TEL1 = smf.ISDBNULLT(v1.TEL1);
                            pSYS.TEL2 = smf.ISDBNULLT(v1.TEL2);
                            pSYS.EMAIL = smf.ISDBNULLT(v1.EMAIL);
                            pSYS.CREATE_ID = smf.ISDBNULLT(v1.CREATE_ID);
                            pSYS.CREATE_DT = Convert.ToDateTime(v1.CREATE_DT);
                            pSYS.IMG = smf.ISDBNULLT(v1.IMG);
                        }

                        // Refreshes the page-level ASPxHyperLink2 with the saved image, or the
                        // default user.jpg when IMG is empty.
                        if (pSYS.IMG.Length > 0)
                        {
                            // Images are served from ~/image/user, and the link text holds the
                            // file name.
                            ASPxHyperLink2.ImageUrl = string.Format("~/image/user/{0}", pSYS.IMG);
                            ASPxHyperLink2.Text = pSYS.IMG;
                        }
                        else
                        {
                            // Only the image is switched to the default here; the link text is
                            // left as it was.
                            ASPxHyperLink2.ImageUrl = string.Format("~/image/user/{0}", "user.jpg");
                        }
                    }
                    catch (Exception TX)
                    {
                        TX.ToString();
                    }
                    // Clears the pending file name so a second click cannot save it again.
                    ASPxTextBox4.Text = "";
                    showAlert("異動完成。");
                }
                else
                {
                    // The numbered failure alerts tell a non-zero result (1) apart from an
                    // exception (2).
                    showAlert("1.異動失敗。");
                }
            }
            catch (Exception)
            {
                // Exceptions from the call or from the conversion of its result end up here.
                showAlert("2.異動失敗。");
            }
        }
    }
    /// <summary>
    /// On each load of the image hyperlink, wires its click to the client-side popup and shows the
    /// focused user's current image.
    /// </summary>
    protected void ASPxHyperLink2_Load(object sender, EventArgs e)
    {
        mainlib.mainfunc smf = new mainlib.mainfunc();

        DevExpress.Web.ASPxGridView.ASPxGridView masterView = this.FindControl<DevExpress.Web.ASPxGridView.ASPxGridView>("ASPxGridView1");

        DevExpress.Web.ASPxEditors.ASPxHyperLink col = sender as DevExpress.Web.ASPxEditors.ASPxHyperLink;
        // The client function OnPopUp receives this link's ClientID.
        col.Attributes.Add("onclick", "OnPopUp('" + col.ClientID + "');");

        // USER_ID comes from the focused master row; the other fields are placeholders overwritten
        // by the lookup.
        dblib.SYS_userdat pSYS = new dblib.SYS_userdat()
        {
            MsgId = "",
            USER_ID = masterView.GetRowValues(masterView.FocusedRowIndex, "USER_ID").ToString(),
            USER_PASSWD = "",
            USER_NAME = "",
            USER_DEPT = "",
            USER_MEMO = "",
            USER_PREM = Convert.ToInt16(CONST_L1),
            TEL1 = "",
            TEL2 = "",
            EMAIL = "",
            CREATE_ID = "",
            CREATE_DT = DateTime.Today,
            IMG = ""
        };

        dblib.NEWPMSEntities pms = new dblib.NEWPMSEntities();
        using (pms)
        {
            try
            {
                var q = from a in pms.SYS_userdat
                        where (a.USER_ID == pSYS.USER_ID)
                        select a;

                // A failed lookup is caught below and leaves IMG empty, so the default image is
                // shown.
                foreach (var v in q)
                {
                    pSYS.MsgId = smf.ISDBNULLT(v.MsgId);
                    pSYS.USER_ID = smf.ISDBNULLT(v.USER_ID);
                    pSYS.USER_PASSWD = smf.ISDBNULLT(v.USER_PASSWD);
                    pSYS.USER_NAME = smf.ISDBNULLT(v.USER_NAME);
                    pSYS.USER_DEPT = smf.ISDBNULLT(v.USER_DEPT);
                    pSYS.USER_MEMO = smf.ISDBNULLT(v.USER_MEMO);
                    pSYS.USER_PREM = v.USER_PREM;
                    pSYS.TEL1 = smf.ISDBNULLT(v.TEL1);
                    pSYS.TEL2 = smf.ISDBNULLT(v.TEL2);
                    pSYS.EMAIL = smf.ISDBNULLT(v.EMAIL);
                    pSYS.CREATE_ID = smf.ISDBNULLT(v.CREATE_ID);
                    pSYS.CREATE_DT = Convert.ToDateTime(v.CREATE_DT);
                    pSYS.IMG = smf.ISDBNULLT(v.IMG);
                }
            }
            catch (Exception TX)
            {
                TX.ToString();
            }
        }

        // The link text is the stored file name; RowUpdating reads it back into IMG, so it must
        // hold the bare name.
        if (pSYS.IMG.Length > 0)
        {
            col.ImageUrl = string.Format("~/image/user/{0}", pSYS.IMG);
            col.Text = pSYS.IMG;
            // The default user.jpg is shown when the named file is missing from disk, while the
            // text still holds the stored name.
            if (!System.IO.File.Exists(Server.MapPath(string.Format("~/image/user/{0}", pSYS.IMG))))
            {
                col.ImageUrl = string.Format("~/image/user/{0}", "user.jpg");
            }
        }
        else
        {
            // No image: the default picture is shown with empty text, so RowUpdating stores an
            // empty IMG.
            col.ImageUrl = string.Format("~/image/user/{0}", "user.jpg");
            col.Text = "";
        }
    }
    /// <summary>
    /// Saves an uploaded image to the folder named by the USERPATH app setting and hands its file
    /// name to ASPxTextBox4 for ASPxButton2_Click.
    /// </summary>
    protected void btnFileUpload_Click(object sender, EventArgs e)
    {
        DevExpress.Web.ASPxPopupControl.ASPxPopupControl Popup = this.FindControl<DevExpress.Web.ASPxPopupControl.ASPxPopupControl>("ASPxPopupControl1");
        // The upload control sits inside the popup, so it is found through the popup's controls.
        FileUpload MyFileUpload = FindControl<FileUpload>(Popup, "FileUpload1");
        System.Web.HttpBrowserCapabilities browser = Request.Browser;
        // The browser name decides which property the file name is read from.
        string Brow = browser.Browser;
        if (MyFileUpload.HasFile)
        {
            string SavePath = System.Web.Configuration.WebConfigurationManager.AppSettings["USERPATH"];
            string _File = string.Empty;

            // Only the exact names "Firefox" and "Chrome" take the PostedFile.FileName branch.
            if (Brow.Equals("Firefox") || Brow.Equals("Chrome"))
            {
                _File = FileUpload1.PostedFile.FileName;
            }
            else
            {
                _File= FileUpload1.FileName;
            }
            // Path.GetFileName reduces either result to the bare file name, so a name sent with a
            // client path is stored without it.
            _File = System.IO.Path.GetFileName(_File);
            // Only .jpg, .jpeg, .png, .gif and .bmp are accepted; the extension is lowercased
            // first, so "PHOTO.JPG" passes.
            if (!new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp" }.Contains(System.IO.Path.GetExtension(_File).ToLower()))
            {
                showAlert("請上傳圖片檔。");
                return;
            }
            // The setting is joined to the file name without a separator, so USERPATH must end
            // with one; a file with the same name is written over.
            FileUpload1.SaveAs(SavePath + _File);
            
            DevExpress.Web.ASPxEditors.ASPxTextBox TXF = FindControl<DevExpress.Web.ASPxEditors.ASPxTextBox>(Popup, "ASPxTextBox4");
            // The saved name goes into ASPxTextBox4 inside the popup, and ASPxButton2_Click reads
            // it to update the user.
            TXF.Text = _File;
            showAlert("上傳成功。");
        }
        else
        {
            showAlert("請先讀取檔案。");
        }
    }
}
