// STAND-IN for Telerik's RadComboBox (Telerik.Web.UI, a paid control suite that is not served here). Own code; only
// what this project calls: the grids' pager "PageSizeComboBox" in the ItemDataBound handlers of
// Admin/FormFiles/List, Admin/ReminderTemplates/List, Admin/Users/List and DelegateQueue (.aspx.cs):
// Items.Clear(), Items.Add(new RadComboBoxItem(text)), FindItemByText(text), item.Attributes.Add(...),
// item.Selected. The grid itself uses AutoPostBack, SelectedValue and SelectedIndexChanged.
// It renders a plain <select name="{UniqueID}"> (with onchange="__doPostBack(...)" when AutoPostBack), one <option>
// per item (its Attributes written on the option), and raises SelectedIndexChanged when a postback brings another
// value. Items are kept in ViewState. See MarkupGuide.cs for markup.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void RadComboBoxSelectedIndexChangedEventHandler(object sender, RadComboBoxSelectedIndexChangedEventArgs e);

    /// <summary>Stand-in: the item chosen and the one chosen before.</summary>
    public class RadComboBoxSelectedIndexChangedEventArgs : EventArgs
    {
        public RadComboBoxSelectedIndexChangedEventArgs(string text, string oldText, string value, string oldValue)
        {
            Text = text;
            OldText = oldText;
            Value = value;
            OldValue = oldValue;
        }

        public string Text { get; private set; }

        public string OldText { get; private set; }

        public string Value { get; private set; }

        public string OldValue { get; private set; }
    }

    /// <summary>Stand-in: an item of a RadComboBox.</summary>
    public class RadComboBoxItem
    {
        private AttributeCollection attributes;
        private string value;

        public RadComboBoxItem()
            : this(string.Empty)
        {
        }

        public RadComboBoxItem(string text)
            : this(text, null)
        {
        }

        public RadComboBoxItem(string text, string value)
        {
            Text = text ?? string.Empty;
            this.value = value;
        }

        public string Text { get; set; }

        /// <summary>The Text unless set.</summary>
        public string Value
        {
            get { return value ?? Text; }
            set { this.value = value; }
        }

        public bool Selected { get; set; }

        /// <summary>Written as attributes of the item's &lt;option&gt;.</summary>
        public AttributeCollection Attributes
        {
            get { return attributes ?? (attributes = new AttributeCollection(new StateBag(true))); }
        }

        internal string RawValue
        {
            get { return value; }
        }
    }

    /// <summary>Stand-in: the items of a RadComboBox.</summary>
    public class RadComboBoxItemCollection : Collection<RadComboBoxItem>
    {
    }

    /// <summary>Stand-in for Telerik's RadComboBox: a drop-down list (see the top of this file).</summary>
    [ParseChildren(true)]
    [PersistChildren(false)]
    public class RadComboBox : WebControl, IPostBackDataHandler
    {
        private readonly RadComboBoxItemCollection items = new RadComboBoxItemCollection();
        private RadComboBoxSelectedIndexChangedEventArgs pendingChange;

        public event RadComboBoxSelectedIndexChangedEventHandler SelectedIndexChanged;

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public RadComboBoxItemCollection Items
        {
            get { return items; }
        }

        public bool AutoPostBack
        {
            get { return (bool)(ViewState["AutoPostBack"] ?? false); }
            set { ViewState["AutoPostBack"] = value; }
        }

        /// <summary>The first item marked Selected, else the first item (as a browser shows a select).</summary>
        public RadComboBoxItem SelectedItem
        {
            get
            {
                foreach (RadComboBoxItem item in items)
                {
                    if (item.Selected) return item;
                }
                return items.Count > 0 ? items[0] : null;
            }
        }

        public string SelectedValue
        {
            get
            {
                RadComboBoxItem selected = SelectedItem;
                return selected == null ? string.Empty : selected.Value;
            }
            set
            {
                foreach (RadComboBoxItem item in items)
                {
                    item.Selected = item.Value == value;
                }
            }
        }

        /// <summary>
        /// This stub renders a plain select element, unlike Telerik's RadComboBox, which renders a
        /// div wrapper holding a text input and a separate drop-down list.
        /// </summary>
        protected override HtmlTextWriterTag TagKey
        {
            get { return HtmlTextWriterTag.Select; }
        }

        public RadComboBoxItem FindItemByText(string text)
        {
            foreach (RadComboBoxItem item in items)
            {
                if (item.Text == text) return item;
            }
            return null;
        }

        protected virtual void OnSelectedIndexChanged(RadComboBoxSelectedIndexChangedEventArgs e)
        {
            if (SelectedIndexChanged != null) SelectedIndexChanged(this, e);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (AutoPostBack && Page != null)
            {
                // Makes the page write its __doPostBack script.
                Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            }
        }

        protected override void AddAttributesToRender(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            if (AutoPostBack && Page != null)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Onchange, Page.ClientScript.GetPostBackEventReference(this, string.Empty));
            }
            base.AddAttributesToRender(writer);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            RadComboBoxItem selected = SelectedItem;
            foreach (RadComboBoxItem item in items)
            {
                writer.WriteBeginTag("option");
                writer.WriteAttribute("value", item.Value, true);
                if (item == selected)
                {
                    writer.WriteAttribute("selected", "selected");
                }
                foreach (string key in item.Attributes.Keys)
                {
                    writer.WriteAttribute(key, item.Attributes[key], true);
                }
                writer.Write(HtmlTextWriter.TagRightChar);
                writer.WriteEncodedText(item.Text);
                writer.WriteEndTag("option");
            }
        }

        protected override object SaveViewState()
        {
            object[] itemState = new object[items.Count * 3];
            for (int i = 0; i < items.Count; i++)
            {
                itemState[i * 3] = items[i].Text;
                itemState[i * 3 + 1] = items[i].RawValue;
                itemState[i * 3 + 2] = items[i].Selected;
            }
            return new Pair(base.SaveViewState(), itemState);
        }

        protected override void LoadViewState(object savedState)
        {
            Pair state = savedState as Pair;
            if (state == null)
            {
                base.LoadViewState(savedState);
                return;
            }
            base.LoadViewState(state.First);
            object[] itemState = (object[])state.Second;
            items.Clear();
            for (int i = 0; i + 2 < itemState.Length; i += 3)
            {
                RadComboBoxItem item = new RadComboBoxItem((string)itemState[i], (string)itemState[i + 1]);
                item.Selected = (bool)itemState[i + 2];
                items.Add(item);
            }
        }

        bool IPostBackDataHandler.LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string posted = postCollection[postDataKey];
            RadComboBoxItem old = SelectedItem;
            if (posted == null || (old != null && old.Value == posted))
            {
                return false;
            }
            RadComboBoxItem chosen = null;
            foreach (RadComboBoxItem item in items)
            {
                if (chosen == null && item.Value == posted) chosen = item;
            }
            if (chosen == null)
            {
                return false;
            }
            foreach (RadComboBoxItem item in items)
            {
                item.Selected = item == chosen;
            }
            pendingChange = new RadComboBoxSelectedIndexChangedEventArgs(
                chosen.Text, old == null ? string.Empty : old.Text, chosen.Value, old == null ? string.Empty : old.Value);
            return true;
        }

        void IPostBackDataHandler.RaisePostDataChangedEvent()
        {
            if (pendingChange != null)
            {
                RadComboBoxSelectedIndexChangedEventArgs change = pendingChange;
                pendingChange = null;
                OnSelectedIndexChanged(change);
            }
        }
    }
}
