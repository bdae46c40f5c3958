// Stand-in for the DevExpress ASP.NET controls (DevExpress.Web), which cannot be had here: the editors
// and containers are the plainest subclasses of the matching System.Web controls, with only the members
// that SYS_MenuUser calls or sets in its markup. The grid is in ASPxGridView.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Web.ASPxEditors
{
    public class ASPxLabel : Label { }
    public class ASPxTextBox : TextBox { }
    public class ASPxButton : Button { }
    public class ASPxHyperLink : HyperLink { }
    public class ASPxCheckBoxList : CheckBoxList { }

    /// <summary>
    /// These args carry nothing in this stub. In DevExpress, ButtonEditClickEventArgs tells which
    /// button was clicked through ButtonIndex.
    /// </summary>
    public class ButtonEditClickEventArgs : EventArgs { }
    public delegate void ButtonEditClickEventHandler(object source, ButtonEditClickEventArgs e);

    /// <summary>A drop-down list whose button (shown when ButtonClick has a handler) posts back and raises ButtonClick.</summary>
    public class ASPxComboBox : DropDownList, IPostBackEventHandler
    {
        public string ValueField { get { return DataValueField; } set { DataValueField = value; } }
        public string TextField { get { return DataTextField; } set { DataTextField = value; } }
        public event ButtonEditClickEventHandler ButtonClick;

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (ButtonClick != null)
            {
                writer.Write("<input type=\"button\" value=\"...\" onclick=\"{0}\" />", Page.ClientScript.GetPostBackEventReference(this, ""));
            }
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            ButtonClick(this, new ButtonEditClickEventArgs());
        }
    }
}

namespace DevExpress.Web.ASPxPanel
{
    public class ASPxPanel : Panel { }
}

namespace DevExpress.Web.ASPxPopupControl
{
    /// <summary>
    /// This popup is a plain panel rendered in place with the page. A DevExpress ASPxPopupControl
    /// stays hidden until it is shown, unless ShowOnPageLoad is set.
    /// </summary>
    public class ASPxPopupControl : Panel { }
}

namespace DevExpress.Web.ASPxTabControl
{
    public class ASPxPageControl : Panel { }
}

namespace DevExpress.Web.Data
{
    public class ASPxDataInitNewRowEventArgs : EventArgs
    {
        public OrderedDictionary NewValues { get; } = new OrderedDictionary();
    }

    public class ASPxDataValidationEventArgs : EventArgs
    {
        public ASPxDataValidationEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; }
        public Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string> Errors { get; } = new Dictionary<DevExpress.Web.ASPxGridView.GridViewColumn, string>();
        public string RowError { get; set; } = "";
    }

    public class ASPxDataInsertingEventArgs : CancelEventArgs
    {
        public ASPxDataInsertingEventArgs(OrderedDictionary newValues) { NewValues = newValues; }
        public OrderedDictionary NewValues { get; }
    }

    public class ASPxDataUpdatingEventArgs : CancelEventArgs
    {
        public ASPxDataUpdatingEventArgs(OrderedDictionary keys, OrderedDictionary newValues) { Keys = keys; NewValues = newValues; }
        public OrderedDictionary Keys { get; }
        public OrderedDictionary NewValues { get; }
    }

    public class ASPxDataDeletedEventArgs : EventArgs
    {
        public ASPxDataDeletedEventArgs(OrderedDictionary keys, OrderedDictionary values) { Keys = keys; Values = values; }
        public OrderedDictionary Keys { get; }
        public OrderedDictionary Values { get; }
    }

    public class ASPxStartRowEditingEventArgs : CancelEventArgs
    {
        public ASPxStartRowEditingEventArgs(object editingKeyValue) { EditingKeyValue = editingKeyValue; }
        public object EditingKeyValue { get; }
    }

    public delegate void ASPxDataInitNewRowEventHandler(object sender, ASPxDataInitNewRowEventArgs e);
    public delegate void ASPxDataValidationEventHandler(object sender, ASPxDataValidationEventArgs e);
    public delegate void ASPxDataInsertingEventHandler(object sender, ASPxDataInsertingEventArgs e);
    public delegate void ASPxDataUpdatingEventHandler(object sender, ASPxDataUpdatingEventArgs e);
    public delegate void ASPxDataDeletedEventHandler(object sender, ASPxDataDeletedEventArgs e);
    public delegate void ASPxStartRowEditingEventHandler(object sender, ASPxStartRowEditingEventArgs e);
}
