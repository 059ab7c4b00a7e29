// Stand-in for the DevExpress WinForms controls this program calls (XtraBars, XtraEditors, XtraGrid,
// XtraPrinting.Localization). DevExpress can't be had here; these are plain classes over WinForms that do
// what the program's code asks of them. A BarManager shows its bars as the form's menu strip, so menu items
// can be clicked, enabled and hidden. Only the members the program calls are here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }

    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }
    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class BarItem : Component
    {
        internal readonly ToolStripMenuItem MenuItem = new ToolStripMenuItem();
        public BarItem() { MenuItem.Click += (s, e) => PerformClick(); }
        public string Name { get { return MenuItem.Name; } set { MenuItem.Name = value; } }
        public string Caption { get { return MenuItem.Text; } set { MenuItem.Text = value; } }
        public bool Enabled { get { return MenuItem.Enabled; } set { MenuItem.Enabled = value; } }
        /// <summary>
        /// The getter gives back only Always or Never. Setting OnlyInCustomizing or OnlyInRuntime
        /// shows the item and reads back as Always, whereas DevExpress keeps the value that was
        /// set.
        /// </summary>
        public BarItemVisibility Visibility
        {
            get { return MenuItem.Available ? BarItemVisibility.Always : BarItemVisibility.Never; }
            set { MenuItem.Available = value != BarItemVisibility.Never; }
        }
        public event ItemClickEventHandler ItemClick;
        public void PerformClick()
        {
            if (Enabled && ItemClick != null) ItemClick(this, new ItemClickEventArgs(this));
        }
    }

    public class BarButtonItem : BarItem { }

    public class LinkPersistInfo
    {
        public LinkPersistInfo(BarItem item) { Item = item; }
        public BarItem Item { get; private set; }
    }

    /// <summary>The links of a bar or submenu; adding one puts its item's menu entry under the owner.</summary>
    public class LinksInfo : List<LinkPersistInfo>
    {
        private readonly ToolStripItemCollection menu;
        internal LinksInfo(ToolStripItemCollection menu) { this.menu = menu; }
        public new void Add(LinkPersistInfo link) { base.Add(link); menu.Add(link.Item.MenuItem); }
        public new void AddRange(IEnumerable<LinkPersistInfo> links) { foreach (LinkPersistInfo l in links) Add(l); }
    }

    public class BarSubItem : BarItem
    {
        public BarSubItem() { LinksPersistInfo = new LinksInfo(MenuItem.DropDownItems); }
        public LinksInfo LinksPersistInfo { get; private set; }
        public LinksInfo ItemLinks { get { return LinksPersistInfo; } }
    }

    public class Bar
    {
        internal readonly MenuStrip Strip = new MenuStrip();
        public Bar() { LinksPersistInfo = new LinksInfo(Strip.Items); }
        public string BarName { get; set; }
        public LinksInfo LinksPersistInfo { get; private set; }
    }

    public class BarManager : Component
    {
        private Form form;
        public BarManager() { Items = new List<BarItem>(); Bars = new List<Bar>(); }
        public List<BarItem> Items { get; private set; }
        public List<Bar> Bars { get; private set; }
        /// <summary>The form whose top shows the bars, the first one as its main menu.</summary>
        public Form Form
        {
            get { return form; }
            set
            {
                form = value;
                foreach (Bar b in Bars)
                {
                    b.Strip.Dock = DockStyle.Top;
                    form.Controls.Add(b.Strip);
                    if (form.MainMenuStrip == null) form.MainMenuStrip = b.Strip;
                }
            }
        }
    }
}

namespace DevExpress.XtraEditors
{
    public class ComboBoxEdit : ComboBox
    {
        public ComboBoxEdit() { Properties = new Repository.RepositoryItemComboBox(Items); }
        public Repository.RepositoryItemComboBox Properties { get; private set; }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    public class RepositoryItemComboBox : Component
    {
        public RepositoryItemComboBox() : this(new ComboBox().Items) { }
        internal RepositoryItemComboBox(ComboBox.ObjectCollection items) { Items = items; }
        public ComboBox.ObjectCollection Items { get; private set; }
        public RepositoryItemComboBox Properties { get { return this; } }
    }
}

namespace DevExpress.XtraGrid
{
    public class GridControl : DataGridView
    {
        public void RefreshDataSource()
        {
            CurrencyManager cm = BindingContext[DataSource] as CurrencyManager;
            if (cm != null) cm.Refresh();
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        public int AbsoluteIndex { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Columns;

    /// <summary>A grid's view over a GridControl whose data source is a list of rows of object[].</summary>
    public class GridView
    {
        public GridView(GridControl grid) { GridControl = grid; Columns = new List<GridColumn>(); }
        public GridControl GridControl { get; private set; }
        public List<GridColumn> Columns { get; private set; }
        public void BeginUpdate() { GridControl.SuspendLayout(); }
        public void EndUpdate() { GridControl.ResumeLayout(); }
        /// <summary>
        /// In this stub, rowHandle is used directly as an index into the data source list, and each
        /// row must be an object[] written at the column's AbsoluteIndex. In DevExpress, a row
        /// handle follows the view's sorting and grouping, and the grid can bind to other kinds of
        /// source.
        /// </summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            object[] row = (object[])((IList)GridControl.DataSource)[rowHandle];
            row[column.AbsoluteIndex] = value;
        }
    }
}

namespace DevExpress.XtraPrinting.Localization
{
    public enum PreviewStringId
    {
        FindControl_CloseButton, FirstPageButton_ToolTip, HighlightEditorIcon_BackColor, LastPageButton_ToolTip,
        MultiplePage_ToolTip, NextPageButton_ToolTip, PageSetup_ToolTip, PreviousPageButton_ToolTip, Print_ToolTip,
        PrintButton_Caption, PrintDirectButton_ToolTip, PrintSizingButton_ToolTip, StatusBar_PageCountFormat,
        StatusBar_ScaleLabel, ZoomTrackBar_ToolTip, ZoomInButton_ToolTip, ZoomOutButton_ToolTip
    }

    /// <summary>The texts a print preview shows; Active is the one in use.</summary>
    public abstract class PreviewLocalizer
    {
        public static PreviewLocalizer Active { get; set; }
        public abstract string Language { get; }
        public abstract string GetLocalizedString(PreviewStringId id);
    }
}

// Namespaces the program names in using lines and takes no type from.
namespace DevExpress.Data.Filtering.Helpers { }
namespace DevExpress.Utils.Menu { }
namespace DevExpress.Utils.Win { }
namespace DevExpress.XtraBars.Docking { }
namespace DevExpress.XtraEditors.Controls { }
namespace DevExpress.XtraEditors.DXErrorProvider { }
namespace DevExpress.XtraEditors.Filtering.Templates { }
namespace DevExpress.XtraGrid.Registrator { }
namespace DevExpress.XtraGrid.Views.BandedGrid { }
namespace DevExpress.XtraGrid.Views.Base { }
namespace DevExpress.XtraGrid.Views.Layout { }
namespace DevExpress.XtraPrinting { }
namespace DevExpress.XtraSplashScreen { }
namespace DevExpress.XtraTab { }
namespace DevExpress.XtraTreeList { }
