// Stand-in for DevExpress.Web.ASPxGridView (the DevExpress grid), which cannot be had here. It shows the
// rows of its DataSourceID in a plain table, with a detail row, a header filter, and an edit form that
// writes through the data source, and it raises the events SYS_MenuUser handles in the order that page
// expects. Its state (focused, expanded and edited row, filter) is kept in ViewState across postbacks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DevExpress.Utils;
using DevExpress.Web.ASPxEditors;
using DevExpress.Web.Data;

namespace DevExpress.Web.ASPxGridView
{
    public enum GridViewRowType { Header, Data, Detail, EditForm }

    [ParseChildren(true)]
    public class GridViewColumn
    {
        public string Caption { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class GridViewCommandColumn : GridViewColumn
    {
        public bool ShowNewButton { get; set; }
        public bool ShowEditButton { get; set; }
        public bool ShowDeleteButton { get; set; }
    }

    public class GridViewEditFormSettings
    {
        public DefaultBoolean Visible { get; set; } = DefaultBoolean.Default;
    }

    public class GridViewDataColumnSettings
    {
        public DefaultBoolean AllowHeaderFilter { get; set; } = DefaultBoolean.Default;
    }

    public class GridViewDataColumn : GridViewColumn
    {
        public string FieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewEditFormSettings EditFormSettings { get; } = new GridViewEditFormSettings();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewDataColumnSettings Settings { get; } = new GridViewDataColumnSettings();

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DataItemTemplate { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate EditItemTemplate { get; set; }

        internal bool InEditForm
        {
            get { return EditFormSettings.Visible == DefaultBoolean.True || (EditFormSettings.Visible == DefaultBoolean.Default && Visible); }
        }
    }

    public class GridViewColumnCollection : Collection<GridViewColumn>
    {
        public GridViewColumn this[string fieldName]
        {
            get { return this.OfType<GridViewDataColumn>().FirstOrDefault(c => c.FieldName == fieldName); }
        }
    }

    [ParseChildren(true)]
    public class GridViewTemplates
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridViewTemplateContainer))]
        public ITemplate DetailRow { get; set; }
    }

    public class GridViewTemplateContainer : Control, INamingContainer
    {
    }

    public class GridViewDetailRows
    {
        ASPxGridView grid;
        internal GridViewDetailRows(ASPxGridView grid) { this.grid = grid; }
        public void CollapseAllRows() { grid.ExpandedRowIndex = -1; }
    }

    public class HeaderFilterValue
    {
        public string DisplayText { get; set; }
        public string Value { get; set; }
        public string Query { get; set; }
    }

    public class ASPxGridViewEditorEventArgs : EventArgs
    {
        public GridViewDataColumn Column { get; internal set; }
        public ASPxTextBox Editor { get; internal set; }
    }

    public class ASPxGridViewTableRowEventArgs : EventArgs
    {
        public GridViewRowType RowType { get; internal set; }
        public TableRow Row { get; internal set; }
        public int VisibleIndex { get; internal set; }
    }

    public class ASPxGridViewTableDataCellEventArgs : EventArgs
    {
        public GridViewDataColumn DataColumn { get; internal set; }
        public TableCell Cell { get; internal set; }
        public int VisibleIndex { get; internal set; }
        public object CellValue { get; internal set; }
    }

    public class ASPxGridViewDetailRowEventArgs : EventArgs
    {
        public int VisibleIndex { get; internal set; }
        public bool Expanded { get; internal set; }
    }

    public class ASPxGridViewHeaderFilterEventArgs : EventArgs
    {
        public GridViewDataColumn Column { get; internal set; }
        public List<HeaderFilterValue> Values { get; } = new List<HeaderFilterValue>();

        public void AddValue(string displayText, string value, string query)
        {
            Values.Add(new HeaderFilterValue() { DisplayText = displayText, Value = value, Query = query });
        }
    }

    public delegate void ASPxGridViewEditorEventHandler(object sender, ASPxGridViewEditorEventArgs e);
    public delegate void ASPxGridViewTableRowEventHandler(object sender, ASPxGridViewTableRowEventArgs e);
    public delegate void ASPxGridViewTableDataCellEventHandler(object sender, ASPxGridViewTableDataCellEventArgs e);
    public delegate void ASPxGridViewDetailRowEventHandler(object sender, ASPxGridViewDetailRowEventArgs e);
    public delegate void ASPxGridViewHeaderFilterEventHandler(object sender, ASPxGridViewHeaderFilterEventArgs e);

    [ParseChildren(true), PersistChildren(false)]
    public class ASPxGridView : Control, INamingContainer, IPostBackEventHandler
    {
        const int NewRow = -2;
        List<object> rows;
        Table table;
        List<TableRow> dataRows = new List<TableRow>();
        Dictionary<string, GridViewTemplateContainer> cells = new Dictionary<string, GridViewTemplateContainer>();
        Dictionary<GridViewDataColumn, ASPxTextBox> editors = new Dictionary<GridViewDataColumn, ASPxTextBox>();
        Dictionary<GridViewColumn, Label> errorLabels = new Dictionary<GridViewColumn, Label>();
        Label rowError;

        public string DataSourceID { get; set; }
        public string KeyFieldName { get; set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewColumnCollection Columns { get; } = new GridViewColumnCollection();

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridViewTemplates Templates { get; } = new GridViewTemplates();

        public GridViewDetailRows DetailRows { get { return new GridViewDetailRows(this); } }

        public event ASPxGridViewEditorEventHandler CellEditorInitialize;
        public event ASPxGridViewTableRowEventHandler HtmlRowCreated;
        public event ASPxGridViewTableDataCellEventHandler HtmlDataCellPrepared;
        public event ASPxGridViewDetailRowEventHandler DetailRowExpandedChanged;
        public event ASPxGridViewHeaderFilterEventHandler HeaderFilterFillItems;
        public event ASPxDataInitNewRowEventHandler InitNewRow;
        public event ASPxStartRowEditingEventHandler StartRowEditing;
        public event ASPxDataValidationEventHandler RowValidating;
        public event ASPxDataInsertingEventHandler RowInserting;
        public event ASPxDataUpdatingEventHandler RowUpdating;
        public event ASPxDataDeletedEventHandler RowDeleted;

        int State(string key, int value) { return ViewState[key] == null ? value : (int)ViewState[key]; }

        public int FocusedRowIndex
        {
            get { return Math.Min(State("Focused", 0), Rows.Count - 1); }
            set { ViewState["Focused"] = value; }
        }

        /// <summary>
        /// This stub keeps a single expanded index, so at most one detail row is open at a time.
        /// The DevExpress grid can keep several detail rows expanded at once unless it is set to
        /// allow only one.
        /// </summary>
        internal int ExpandedRowIndex
        {
            get { return State("Expanded", -1); }
            set { ViewState["Expanded"] = value; DataBind(); }
        }

        int EditingRowIndex
        {
            get { return State("Editing", -1); }
            set { ViewState["Editing"] = value; DataBind(); }
        }

        string FilterExpression
        {
            get { return (string)ViewState["Filter"] ?? ""; }
            set { ViewState["Filter"] = value; }
        }

        public bool IsNewRowEditing { get { return EditingRowIndex == NewRow; } }

        DataSourceView View
        {
            get
            {
                for (Control container = NamingContainer; container != null; container = container.NamingContainer)
                {
                    IDataSource source = container.FindControl(DataSourceID) as IDataSource;
                    if (source != null)
                    {
                        return source.GetView("");
                    }
                }
                throw new HttpException("DataSourceID " + DataSourceID + " not found.");
            }
        }

        List<object> Rows
        {
            get
            {
                if (rows == null)
                {
                    List<object> selected = new List<object>();
                    View.Select(DataSourceSelectArguments.Empty, data => selected.AddRange(data.Cast<object>()));
                    // Only a filter of the exact form [Field] = 'text' is applied, and it compares
                    // values as strings. Any other expression leaves all rows shown, whereas the
                    // DevExpress grid parses its full criteria language.
                    Match filter = Regex.Match(FilterExpression, @"^\[(\w+)\] = '(.*)'$");
                    rows = selected.Where(row => !filter.Success || Convert.ToString(Value(row, filter.Groups[1].Value)) == filter.Groups[2].Value).ToList();
                }
                return rows;
            }
        }

        static object Value(object row, string fieldName)
        {
            PropertyDescriptor field = TypeDescriptor.GetProperties(row).Find(fieldName, true);
            return field == null ? null : field.GetValue(row);
        }

        public object GetRowValues(int visibleIndex, string fieldName)
        {
            return visibleIndex >= 0 && visibleIndex < Rows.Count ? Value(Rows[visibleIndex], fieldName) : null;
        }

        public Control FindRowCellTemplateControl(int visibleIndex, GridViewDataColumn column, string id)
        {
            return FindCellControl(visibleIndex + column.FieldName, id);
        }

        public Control FindEditRowCellTemplateControl(GridViewDataColumn column, string id)
        {
            return FindCellControl("edit" + column.FieldName, id);
        }

        Control FindCellControl(string cell, string id)
        {
            EnsureChildControls();
            GridViewTemplateContainer container;
            return cells.TryGetValue(cell, out container) ? container.FindControl(id) : null;
        }

        /// <summary>Reads the rows again and builds the table anew when it is next needed.</summary>
        public override void DataBind()
        {
            rows = null;
            ChildControlsCreated = false;
        }

        public override ControlCollection Controls
        {
            get { EnsureChildControls(); return base.Controls; }
        }

        protected override object SaveViewState()
        {
            ViewState["EditForm"] = string.Join(",", Columns.OfType<GridViewDataColumn>().Select(c => c.EditFormSettings.Visible));
            return base.SaveViewState();
        }

        protected override void LoadViewState(object savedState)
        {
            base.LoadViewState(savedState);
            string[] visible = ((string)ViewState["EditForm"] ?? "").Split(',');
            foreach (var column in Columns.OfType<GridViewDataColumn>().Zip(visible, (c, v) => new { c, v }))
            {
                column.c.EditFormSettings.Visible = (DefaultBoolean)Enum.Parse(typeof(DefaultBoolean), column.v);
            }
        }

        string Command(string argument)
        {
            return string.Format("<a href=\"{0}\">", HttpUtility.HtmlAttributeEncode(Page.ClientScript.GetPostBackClientHyperlink(this, argument)));
        }

        TableRow AddRow(GridViewRowType rowType, int visibleIndex, int at)
        {
            TableRow row = new TableRow();
            table.Rows.AddAt(at, row);
            if (HtmlRowCreated != null)
            {
                HtmlRowCreated(this, new ASPxGridViewTableRowEventArgs() { RowType = rowType, Row = row, VisibleIndex = visibleIndex });
            }
            return row;
        }

        TableCell AddCell(TableRow row, string html)
        {
            TableCell cell = new TableCell();
            cell.Controls.Add(new LiteralControl(html));
            row.Cells.Add(cell);
            return cell;
        }

        void AddTemplate(TableCell cell, ITemplate template, string key)
        {
            GridViewTemplateContainer container = new GridViewTemplateContainer() { ID = "c" + key };
            template.InstantiateIn(container);
            cell.Controls.Add(container);
            container.DataBind();
            cells[key] = container;
        }

        protected override void CreateChildControls()
        {
            base.Controls.Clear();
            cells.Clear();
            dataRows.Clear();
            editors.Clear();
            errorLabels.Clear();
            table = new Table() { EnableViewState = false, GridLines = GridLines.Both, CellPadding = 3 };
            base.Controls.Add(table);

            TableRow header = AddRow(GridViewRowType.Header, -1, 0);
            header.Font.Bold = true;
            if (Templates.DetailRow != null)
            {
                AddCell(header, "");
            }
            foreach (GridViewColumn column in Columns.Where(c => c.Visible))
            {
                GridViewCommandColumn commands = column as GridViewCommandColumn;
                TableCell cell = AddCell(header, HttpUtility.HtmlEncode(column.Caption) + (commands != null && commands.ShowNewButton ? Command("NEW") + "新增</a>" : ""));
                GridViewDataColumn dataColumn = column as GridViewDataColumn;
                if (dataColumn != null && dataColumn.Settings.AllowHeaderFilter == DefaultBoolean.True)
                {
                    AddHeaderFilter(cell, dataColumn);
                }
            }

            for (int i = 0; i < Rows.Count; i++)
            {
                TableRow row = AddRow(GridViewRowType.Data, i, table.Rows.Count);
                dataRows.Add(row);
                if (Templates.DetailRow != null)
                {
                    AddCell(row, Command((i == ExpandedRowIndex ? "COLLAPSE|" : "EXPAND|") + i) + (i == ExpandedRowIndex ? "[-]" : "[+]") + "</a>");
                }
                foreach (GridViewColumn column in Columns.Where(c => c.Visible))
                {
                    GridViewDataColumn dataColumn = column as GridViewDataColumn;
                    GridViewCommandColumn commands = column as GridViewCommandColumn;
                    if (dataColumn == null)
                    {
                        AddCell(row, (commands != null && commands.ShowEditButton ? Command("EDIT|" + i) + "編輯</a> " : "")
                                   + (commands != null && commands.ShowDeleteButton ? Command("DELETE|" + i) + "刪除</a>" : ""));
                    }
                    else if (dataColumn.DataItemTemplate != null)
                    {
                        AddTemplate(AddCell(row, ""), dataColumn.DataItemTemplate, i + dataColumn.FieldName);
                    }
                    else
                    {
                        AddCell(row, HttpUtility.HtmlEncode(Convert.ToString(GetRowValues(i, dataColumn.FieldName))));
                    }
                }
                if (i == ExpandedRowIndex)
                {
                    TableRow detail = AddRow(GridViewRowType.Detail, i, table.Rows.Count);
                    TableCell cell = AddCell(detail, "");
                    cell.ColumnSpan = row.Cells.Count;
                    AddTemplate(cell, Templates.DetailRow, "detail");
                }
            }

            // The edited row's cells are prepared after the edit form is built, so that what the page
            // sets in the form's template controls from them stays.
            for (int i = 0; i < Rows.Count; i++)
            {
                if (i != EditingRowIndex)
                {
                    PrepareCells(i);
                }
            }
            if (EditingRowIndex != -1)
            {
                AddEditForm();
                if (EditingRowIndex >= 0)
                {
                    PrepareCells(EditingRowIndex);
                }
            }
        }

        void AddHeaderFilter(TableCell cell, GridViewDataColumn column)
        {
            ASPxGridViewHeaderFilterEventArgs e = new ASPxGridViewHeaderFilterEventArgs() { Column = column };
            foreach (string value in Rows.Select(row => Convert.ToString(Value(row, column.FieldName))).Distinct())
            {
                e.AddValue(value, value, string.Format("[{0}] = '{1}'", column.FieldName, value));
            }
            if (HeaderFilterFillItems != null)
            {
                HeaderFilterFillItems(this, e);
            }
            Page.ClientScript.GetPostBackEventReference(this, "");
            string html = string.Format("<br /><select onchange=\"__doPostBack('{0}', 'FILTER|' + this.value)\"><option value=\"\">(全部)</option>", UniqueID);
            foreach (HeaderFilterValue value in e.Values)
            {
                html += string.Format("<option value=\"{0}\"{1}>{2}</option>", HttpUtility.HtmlAttributeEncode(value.Query),
                    value.Query == FilterExpression ? " selected=\"selected\"" : "", HttpUtility.HtmlEncode(value.DisplayText));
            }
            cell.Controls.Add(new LiteralControl(html + "</select>"));
        }

        void PrepareCells(int visibleIndex)
        {
            if (HtmlDataCellPrepared == null)
            {
                return;
            }
            foreach (GridViewDataColumn column in Columns.OfType<GridViewDataColumn>().Where(c => c.Visible))
            {
                HtmlDataCellPrepared(this, new ASPxGridViewTableDataCellEventArgs()
                {
                    DataColumn = column,
                    VisibleIndex = visibleIndex,
                    CellValue = GetRowValues(visibleIndex, column.FieldName)
                });
            }
        }

        void AddEditForm()
        {
            TableRow formRow = AddRow(GridViewRowType.EditForm, EditingRowIndex, IsNewRowEditing ? 1 : table.Rows.GetRowIndex(dataRows[EditingRowIndex]) + 1);
            TableCell formCell = AddCell(formRow, "");
            formCell.ColumnSpan = table.Rows[0].Cells.Count;
            rowError = new Label() { ForeColor = System.Drawing.Color.Red };
            formCell.Controls.Add(rowError);
            Table form = new Table();
            formCell.Controls.Add(form);
            foreach (GridViewDataColumn column in Columns.OfType<GridViewDataColumn>().Where(c => c.InEditForm))
            {
                TableRow row = new TableRow();
                form.Rows.Add(row);
                AddCell(row, HttpUtility.HtmlEncode(column.Caption));
                TableCell cell = AddCell(row, "");
                if (column.EditItemTemplate != null)
                {
                    AddTemplate(cell, column.EditItemTemplate, "edit" + column.FieldName);
                }
                else
                {
                    // Every edited column without an edit template gets a plain text box here. In
                    // DevExpress, the Editor passed to CellEditorInitialize is typed as the editor
                    // base class, and the actual editor depends on the column type.
                    ASPxTextBox editor = new ASPxTextBox() { ID = "ed" + editors.Count };
                    cell.Controls.Add(editor);
                    editor.Text = Convert.ToString(GetRowValues(EditingRowIndex, column.FieldName));
                    editors[column] = editor;
                    if (CellEditorInitialize != null)
                    {
                        CellEditorInitialize(this, new ASPxGridViewEditorEventArgs() { Column = column, Editor = editor });
                    }
                }
                errorLabels[column] = new Label() { ForeColor = System.Drawing.Color.Red };
                AddCell(row, "").Controls.Add(errorLabels[column]);
            }
            formCell.Controls.Add(new LiteralControl(Command("UPDATE") + "更新</a> " + Command("CANCEL") + "取消</a>"));
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string command = eventArgument.Split('|')[0];
            string argument = eventArgument.Substring(command.Length).TrimStart('|');
            int visibleIndex = argument.Length > 0 && char.IsDigit(argument[0]) ? int.Parse(argument) : -1;
            switch (command)
            {
                case "EXPAND":
                case "COLLAPSE":
                    ExpandedRowIndex = command == "EXPAND" ? visibleIndex : -1;
                    EnsureChildControls();
                    if (DetailRowExpandedChanged != null)
                    {
                        DetailRowExpandedChanged(this, new ASPxGridViewDetailRowEventArgs() { VisibleIndex = visibleIndex, Expanded = command == "EXPAND" });
                    }
                    break;
                case "FILTER":
                    FilterExpression = argument;
                    EditingRowIndex = -1;
                    ExpandedRowIndex = -1;
                    break;
                case "NEW":
                    EditingRowIndex = NewRow;
                    ASPxDataInitNewRowEventArgs init = new ASPxDataInitNewRowEventArgs();
                    if (InitNewRow != null)
                    {
                        InitNewRow(this, init);
                    }
                    EnsureChildControls();
                    foreach (var editor in editors.Where(ed => init.NewValues.Contains(ed.Key.FieldName)))
                    {
                        editor.Value.Text = Convert.ToString(init.NewValues[editor.Key.FieldName]);
                    }
                    break;
                case "EDIT":
                    ASPxStartRowEditingEventArgs start = new ASPxStartRowEditingEventArgs(GetRowValues(visibleIndex, KeyFieldName));
                    if (StartRowEditing != null)
                    {
                        StartRowEditing(this, start);
                    }
                    if (!start.Cancel)
                    {
                        FocusedRowIndex = visibleIndex;
                        EditingRowIndex = visibleIndex;
                    }
                    break;
                case "CANCEL":
                    EditingRowIndex = -1;
                    break;
                case "UPDATE":
                    UpdateEdit();
                    break;
                // This stub raises no RowDeleting before the delete. DevExpress raises a
                // cancelable RowDeleting first, and then RowDeleted.
                case "DELETE":
                    FocusedRowIndex = visibleIndex;
                    OrderedDictionary keys = new OrderedDictionary() { { KeyFieldName, GetRowValues(visibleIndex, KeyFieldName) } };
                    OrderedDictionary values = new OrderedDictionary();
                    foreach (GridViewDataColumn column in Columns.OfType<GridViewDataColumn>())
                    {
                        values[column.FieldName] = GetRowValues(visibleIndex, column.FieldName);
                    }
                    View.Delete(keys, values, (affected, ex) => false);
                    // The rows are read again after the change, so the focused index may now name another row.
                    DataBind();
                    if (RowDeleted != null)
                    {
                        RowDeleted(this, new ASPxDataDeletedEventArgs(keys, values));
                    }
                    EditingRowIndex = -1;
                    ExpandedRowIndex = -1;
                    break;
            }
        }

        void UpdateEdit()
        {
            EnsureChildControls();
            OrderedDictionary values = new OrderedDictionary();
            foreach (var editor in editors)
            {
                values[editor.Key.FieldName] = editor.Value.Text;
            }
            ASPxDataValidationEventArgs validation = new ASPxDataValidationEventArgs(values);
            if (RowValidating != null)
            {
                RowValidating(this, validation);
            }
            foreach (var label in errorLabels)
            {
                string error;
                label.Value.Text = validation.Errors.TryGetValue(label.Key, out error) ? error : "";
            }
            rowError.Text = HttpUtility.HtmlEncode(validation.RowError);
            if (validation.Errors.Count > 0 || validation.RowError.Length > 0)
            {
                return;
            }
            if (IsNewRowEditing)
            {
                ASPxDataInsertingEventArgs inserting = new ASPxDataInsertingEventArgs(values);
                if (RowInserting != null)
                {
                    RowInserting(this, inserting);
                }
                if (!inserting.Cancel)
                {
                    View.Insert(values, (affected, ex) => false);
                }
            }
            else
            {
                OrderedDictionary keys = new OrderedDictionary() { { KeyFieldName, GetRowValues(EditingRowIndex, KeyFieldName) } };
                ASPxDataUpdatingEventArgs updating = new ASPxDataUpdatingEventArgs(keys, values);
                if (RowUpdating != null)
                {
                    RowUpdating(this, updating);
                }
                if (!updating.Cancel)
                {
                    View.Update(keys, values, null, (affected, ex) => false);
                }
            }
            // This line runs whenever validation passed, even if a handler set Cancel, so the edit
            // form always closes here. DevExpress leaves a canceled insert or update in edit mode
            // until CancelEdit is called.
            EditingRowIndex = -1;
        }
    }
}
