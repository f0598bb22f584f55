/*
 * Runs the options dialog that reads stored settings into its controls and writes them back when
 * OK is pressed. The constructor removes tab pages according to its argument, and both InitStatus
 * and butOk_Click then check which pages remain, so a section is only loaded and saved when its
 * page is still in the tab control. The checkbox handlers enable or disable the dependent grid
 * options from the current user's role and the edit and cell-select boxes. Cancel closes the form
 * through its DialogResult without saving anything.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;

using Teigha.DatabaseServices;
using Teigha.Geometry;
namespace lantara.datamngr {
    public class OptionsForm : Form {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Holds the pages left after the constructor runs. Contains(tabGrid) and Contains(tabMain)
        /// are the tests that decide which settings are loaded and saved.
        /// </summary>
        private TabControl tabsPanel;
        private TabPage tabMain;
        private TabPage tabGrid;
        private TabPage tabCurTable;
        private ListView lvRight;
        private ListBox lbLeft;
        private Button butRemove;
        private Button butAdd;
        private GroupBox gbZoom;
        private TextBox tbZoomSize;
        private Label labelZoomXref;
        private Label labelZoomSize;
        private RadioButton rbZoomInsertPoint;
        private RadioButton rbZoomExtents;
        private GroupBox gbGrid;
        private CheckBox chbAllowEdit;
        private ComboBox cbZoomXref;
        private CheckBox chbAllowRightDrag;
        private CheckBox chbCellSelect;
        public CheckBox chbAllowCopyPaste;
        private Button butCancel;
        private Button butOk;
        private Button butRemoveAll;
        private Button butAddAll;
        private CheckBox chbAutoLogin;
        private CheckBox chbZoomAfterEdit;
        private CheckBox chbConfirmWriteToDwgOnImport;
        private TextBox tbNonAttributeValue;
        private CheckBox chbEditableNonAttributeValue;
        private GroupBox gbMisc;
        private CheckBox chbConfirmExternalSaving;
        private Label labelLanguage;
        /// <summary>
        /// Items are ComboItems whose value is the language code, "" for English or "de".
        /// </summary>
        private ComboBox cbLanguage;
        private GroupBox gbDecimal;
        private TextBox tbDecimalPlaces;
        private Label label2;
        /// <summary>
        /// Items are ComboItems holding a boxed DwgVersion, added by AddVersion.
        /// </summary>
        private ComboBox cbDwgVersion;
        /// <summary>
        /// "grid" leaves only the grid page, "main" leaves the main and grid pages, and any other
        /// value, null included, keeps all three. InitStatus runs only after the pages are removed,
        /// because it reads which pages remain.
        /// </summary>
        public OptionsForm(string sPage) {
            gc.SetLanguage();
            InitializeComponent();
            if (sPage == "grid") {
				tabsPanel.TabPages.Remove(tabMain);
				tabsPanel.TabPages.Remove(tabCurTable);
            } else if (sPage == "main") {
				tabsPanel.TabPages.Remove(tabCurTable);
            }
            InitStatus();
        }
        /// <summary>
        /// Fills only the sections whose page is present. Any exception is logged and ends the
        /// method, so later controls keep their designer defaults.
        /// </summary>
        private void InitStatus() {
            Option.RestoreWindowStatus(this, "OptionsForm");
            try {
                if (tabsPanel.TabPages.Contains(tabGrid)) { // Jen kdyz je viditelnej GRID
                    cbZoomXref.Items.Add(gc.S("Zoom_to_Master"));
                    cbZoomXref.Items.Add(gc.S("Zoom_to_Xref"));
                    cbZoomXref.Items.Add(gc.S("Zoom_Show_question"));
                    // The three items just added define indexes 0 to 2. A stored value outside
                    // -1..2 makes SelectedIndex throw, and the outer catch then skips the rest of
                    // the grid and main setup.
                    cbZoomXref.SelectedIndex = Option.GetGridInt("ZoomXref");
                    tbZoomSize.Text = Option.GetGrid("ZoomSize");
                    rbZoomInsertPoint.Checked = Option.GetGridBool("ZoomInsertPoint");
                    // Both radio buttons are set so exactly one is checked, even when the stored
                    // flag is false.
                    rbZoomExtents.Checked = !rbZoomInsertPoint.Checked;
					tbDecimalPlaces.Text = gc.DecimalPlaces.ToString();

                    // Without a current user, or for a role that cannot modify data, the
                    // edit-related boxes still show their stored values but cannot be changed.
                    bool isEditor = (dbUtil.CurrentUser != null) && dbUtil.CurrentUser.Role.IsDataModifier;
                    chbAllowEdit.Enabled = isEditor;
                    chbCellSelect.Enabled = isEditor;
                    // Right-drag is hidden, disabled and unchecked, so the value saved for it on
                    // OK is always false.
                    chbAllowRightDrag.Visible = false;
                    chbAllowRightDrag.Enabled = false;
                    chbAllowCopyPaste.Enabled = isEditor;

                    chbAllowEdit.Checked = !Option.GetGridBool("NoAllowEdit");
                    chbCellSelect.Checked = Option.GetGridBool("CellSelect");
                    chbAllowRightDrag.Checked = false;
                    chbAllowCopyPaste.Checked = Option.GetGridBool("AllowCopyPaste");
                    chbZoomAfterEdit.Checked = Option.ZoomAfterEdit;

                    chbEditableNonAttributeValue.Checked = dm.IsEditableNonAttributeValue;
                    tbNonAttributeValue.Text = dm.NonAttributeValue;
                    // A direct call applies the enabling rule after loading. Setting Checked
                    // raises CheckedChanged only when the value actually changes, so the rule
                    // would otherwise not always run. The call also narrows the copy-paste
                    // enabling set a few lines above.
                    chbCellSelect_CheckedChanged(chbCellSelect, null);
                }
                if (tabsPanel.TabPages.Contains(tabMain)) { // Jen kdyz je viditelnej MAIN
                    chbAutoLogin.Checked = Option.GetLastBool("AutoLogin");
					chbConfirmWriteToDwgOnImport.Checked = !Option.GetLastBool("NoConfirmWriteToDwg");
                    chbConfirmExternalSaving.Checked = !Option.GetLastBool("NoConfirmExternalSaving");
                    // Only a stored "de" selects Deutsch (index 1). Any other stored value,
                    // including an empty or unknown one, shows English.
                    int actLng = 0;
                    string sL = Option.GetLast("Language");
                    cbLanguage.Items.Add(new ComboItem("English", ""));
                    cbLanguage.Items.Add(new ComboItem("Deutsch", "de"));
                    if (sL == "de") {
                        actLng = 1;
                    }
                    cbLanguage.SelectedIndex = actLng;

                    // Items appear in this order. If none equals Option.DwgVersion, nothing is
                    // selected, and OK then leaves the stored version unchanged.
                    AddVersion(DwgVersion.AC1015, "DWG 2000");
                    AddVersion(DwgVersion.AC1800, "DWG 2004");
                    AddVersion(DwgVersion.AC1021, "DWG 2007");
                    AddVersion(DwgVersion.AC1024, "DWG 2010");
                    AddVersion(DwgVersion.AC1027, "DWG 2013");
                    AddVersion(DwgVersion.AC1032, "DWG 2018");
                }
            } catch (Exception e) {
                gc.DebugError(e, "OptionsForm InitStatus");
            }
        }
        /// <summary>
        /// Adds one version entry and selects it when it matches the stored version.
        /// </summary>
        void AddVersion(DwgVersion ver, string sVer) {
            ComboItem item = new ComboItem(sVer, ver);
            cbDwgVersion.Items.Add(item);
            if (ver == Option.DwgVersion) {
                cbDwgVersion.SelectedItem = item;
            }
        }

        /// <summary>
        /// Editing the allow-edit box re-runs the same enabling rule as cell select.
        /// </summary>
        private void chbAllowEdit_CheckedChanged(object sender, EventArgs e) {
            chbCellSelect_CheckedChanged(sender, e);
        }

        /// <summary>
        /// Copy-paste needs an editor, cell select and allow edit. Zoom-after-edit needs an editor
        /// and allow edit. For example, an editor with allow edit checked but cell select unchecked
        /// gets copy-paste disabled and zoom-after-edit enabled.
        /// </summary>
        private void chbCellSelect_CheckedChanged(object sender, EventArgs e) {
            bool isEditor = (dbUtil.CurrentUser != null) && dbUtil.CurrentUser.Role.IsDataModifier;
            chbAllowCopyPaste.Enabled = isEditor && chbCellSelect.Checked && chbAllowEdit.Checked;
            chbZoomAfterEdit.Enabled = isEditor && chbAllowEdit.Checked;
        }

        private void chbAllowRightDrag_CheckedChanged(object sender, EventArgs e) {

        }

        private void chbAllowCopyPaste_CheckedChanged(object sender, EventArgs e) {

        }

        private void tbZoomSize_TextChanged(object sender, EventArgs e) {

        }

        private void rbZoomExtents_CheckedChanged(object sender, EventArgs e) {

        }

        private void rbZoomInsertPoint_CheckedChanged(object sender, EventArgs e) {

        }

        private void cbZoomXref_SelectedIndexChanged(object sender, EventArgs e) {

        }

        private void lbLeft_MouseDoubleClick(object sender, MouseEventArgs e) {
        }

        private void butAdd_Click(object sender, EventArgs e) {
        }

        private void butRemove_Click(object sender, EventArgs e) {
        }

        /// <summary>
        /// Saves the window status, then only the sections whose page is present. The dependent
        /// grid options are ANDed with allow edit, so unchecking allow edit stores false for them
        /// even if their boxes stay checked.
        /// </summary>
        private void butOk_Click(object sender, EventArgs e) {
            try {
                Option.SaveWindowStatus(this, "OptionsForm");
                if (tabsPanel.TabPages.Contains(tabGrid)) { // Jen kdyz je viditelnej GRID
                    Option.SetGrid("ZoomSize", tbZoomSize.Text);
                    Option.SetGrid("ZoomInsertPoint", rbZoomInsertPoint.Checked);
                    Option.SetGrid("NoAllowEdit", !chbAllowEdit.Checked);
                    Option.SetGrid("ZoomXref", cbZoomXref.SelectedIndex);
                    Option.SetGrid("CellSelect", chbCellSelect.Checked);
                    Option.SetGrid("AllowRightDrag", chbAllowRightDrag.Checked && chbAllowEdit.Checked);
                    Option.SetGrid("AllowCopyPaste", chbAllowCopyPaste.Checked && chbAllowEdit.Checked);
                    Option.SetGrid("ZoomAfterEdit", chbZoomAfterEdit.Checked && chbAllowEdit.Checked);
                    gc.DecimalPlaces = su.String2Int(tbDecimalPlaces.Text);
                    // The non-attribute value text box is read-only, so only the editable flag is
                    // written back.
                    dm.IsEditableNonAttributeValue = chbEditableNonAttributeValue.Checked;
                }
                if (tabsPanel.TabPages.Contains(tabMain)) { // Jen kdyz je viditelnej MAIN
                    Option.SetLast("AutoLogin", chbAutoLogin.Checked);
					Option.SetLast("NoConfirmWriteToDwg", !chbConfirmWriteToDwgOnImport.Checked);
                    Option.SetLast("NoConfirmExternalSaving", !chbConfirmExternalSaving.Checked);
                    string s;
                    ComboItem item = cbDwgVersion.SelectedItem as ComboItem;
                    // The cast normally succeeds because AddVersion stores DwgVersion values. If
                    // it fails, the selection is logged and the value's string form is converted
                    // by Option.GetDwgVersion.
                    if (item != null && item.Value != null) {
                        try {
                            Option.DwgVersion = (Teigha.DatabaseServices.DwgVersion)item.Value;
                        } catch {
                            gc.DebugMsg("cbDwgVersion.SelectedValue = " + su.ToString(cbDwgVersion.SelectedValue) + " cbDwgVersion.SelectedText="+ cbDwgVersion.SelectedText + " item.Text="+item.Text);
                            Option.DwgVersion = Option.GetDwgVersion(item.Value.ToString());
                        }
                    }

                    item = cbLanguage.SelectedItem as ComboItem;
                    s = "";
                    if (item != null && item.Value != null) {
                        s = item.Value.ToString();
                    }
                    // Language is stored and reapplied only when the code differs from the saved
                    // one, and the user gets an info message about it.
                    if (s != Option.GetLast("Language")) {
                        Option.SetLast("Language", s);
                        gc.SetLanguage();
                        su.MessageInfo(gc.S("Changing_language_will_reflected_after_restart"));
                    }
                }
            } catch (Exception ex) {
                gc.DebugError(ex, "OptionsForm butOk_Click");
            }
            // Runs even after an exception in saving, because the catch only logs. The dialog
            // therefore always closes with OK from this button.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }
        /// <summary>
        /// Disposes the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Builds the controls with layout and text from the form's resources, and adds the pages
        /// in the order main, grid, current table. It also wires the events, with shared handlers:
        /// chbZoomAfterEdit and chbCellSelect both run chbCellSelect_CheckedChanged, each
        /// Add/Remove button pair shares one click handler, and tbNonAttributeValue and tbZoomSize
        /// share a text-changed handler.
        /// </summary>
        private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OptionsForm));
			this.tabsPanel = new System.Windows.Forms.TabControl();
			this.tabMain = new System.Windows.Forms.TabPage();
			this.label2 = new System.Windows.Forms.Label();
			this.labelLanguage = new System.Windows.Forms.Label();
			this.cbDwgVersion = new System.Windows.Forms.ComboBox();
			this.cbLanguage = new System.Windows.Forms.ComboBox();
			this.chbConfirmExternalSaving = new System.Windows.Forms.CheckBox();
			this.chbConfirmWriteToDwgOnImport = new System.Windows.Forms.CheckBox();
			this.chbAutoLogin = new System.Windows.Forms.CheckBox();
			this.tabGrid = new System.Windows.Forms.TabPage();
			this.gbDecimal = new System.Windows.Forms.GroupBox();
			this.tbDecimalPlaces = new System.Windows.Forms.TextBox();
			this.gbMisc = new System.Windows.Forms.GroupBox();
			this.chbEditableNonAttributeValue = new System.Windows.Forms.CheckBox();
			System.Windows.Forms.Label labelNonAttributeValue;
			System.Windows.Forms.Label label1;
			this.tbNonAttributeValue = new System.Windows.Forms.TextBox();
			this.gbGrid = new System.Windows.Forms.GroupBox();
			this.chbAllowCopyPaste = new System.Windows.Forms.CheckBox();
			this.chbAllowRightDrag = new System.Windows.Forms.CheckBox();
			this.chbZoomAfterEdit = new System.Windows.Forms.CheckBox();
			this.chbCellSelect = new System.Windows.Forms.CheckBox();
			this.chbAllowEdit = new System.Windows.Forms.CheckBox();
			this.gbZoom = new System.Windows.Forms.GroupBox();
			this.cbZoomXref = new System.Windows.Forms.ComboBox();
			this.tbZoomSize = new System.Windows.Forms.TextBox();
			this.labelZoomXref = new System.Windows.Forms.Label();
			this.labelZoomSize = new System.Windows.Forms.Label();
			this.rbZoomInsertPoint = new System.Windows.Forms.RadioButton();
			this.rbZoomExtents = new System.Windows.Forms.RadioButton();
			this.tabCurTable = new System.Windows.Forms.TabPage();
			this.butRemoveAll = new System.Windows.Forms.Button();
			this.butRemove = new System.Windows.Forms.Button();
			this.butAddAll = new System.Windows.Forms.Button();
			this.butAdd = new System.Windows.Forms.Button();
			this.lbLeft = new System.Windows.Forms.ListBox();
			this.lvRight = new System.Windows.Forms.ListView();
			this.butCancel = new System.Windows.Forms.Button();
			this.butOk = new System.Windows.Forms.Button();
			labelNonAttributeValue = new System.Windows.Forms.Label();
			label1 = new System.Windows.Forms.Label();
			this.tabsPanel.SuspendLayout();
			this.tabMain.SuspendLayout();
			this.tabGrid.SuspendLayout();
			this.gbDecimal.SuspendLayout();
			this.gbMisc.SuspendLayout();
			this.gbGrid.SuspendLayout();
			this.gbZoom.SuspendLayout();
			this.tabCurTable.SuspendLayout();
			this.SuspendLayout();
			// 
			// labelNonAttributeValue
			// 
			resources.ApplyResources(labelNonAttributeValue, "labelNonAttributeValue");
			labelNonAttributeValue.Name = "labelNonAttributeValue";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// tabsPanel
			// 
			resources.ApplyResources(this.tabsPanel, "tabsPanel");
			this.tabsPanel.Controls.Add(this.tabMain);
			this.tabsPanel.Controls.Add(this.tabGrid);
			this.tabsPanel.Controls.Add(this.tabCurTable);
			this.tabsPanel.Name = "tabsPanel";
			this.tabsPanel.SelectedIndex = 0;
			// 
			// tabMain
			// 
			resources.ApplyResources(this.tabMain, "tabMain");
			this.tabMain.Controls.Add(this.label2);
			this.tabMain.Controls.Add(this.labelLanguage);
			this.tabMain.Controls.Add(this.cbDwgVersion);
			this.tabMain.Controls.Add(this.cbLanguage);
			this.tabMain.Controls.Add(this.chbConfirmExternalSaving);
			this.tabMain.Controls.Add(this.chbConfirmWriteToDwgOnImport);
			this.tabMain.Controls.Add(this.chbAutoLogin);
			this.tabMain.Name = "tabMain";
			this.tabMain.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// labelLanguage
			// 
			resources.ApplyResources(this.labelLanguage, "labelLanguage");
			this.labelLanguage.Name = "labelLanguage";
			// 
			// cbDwgVersion
			// 
			resources.ApplyResources(this.cbDwgVersion, "cbDwgVersion");
			this.cbDwgVersion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbDwgVersion.FormattingEnabled = true;
			this.cbDwgVersion.Name = "cbDwgVersion";
			// 
			// cbLanguage
			// 
			resources.ApplyResources(this.cbLanguage, "cbLanguage");
			this.cbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbLanguage.FormattingEnabled = true;
			this.cbLanguage.Name = "cbLanguage";
			// 
			// chbConfirmExternalSaving
			// 
			resources.ApplyResources(this.chbConfirmExternalSaving, "chbConfirmExternalSaving");
			this.chbConfirmExternalSaving.Name = "chbConfirmExternalSaving";
			this.chbConfirmExternalSaving.UseVisualStyleBackColor = true;
			// 
			// chbConfirmWriteToDwgOnImport
			// 
			resources.ApplyResources(this.chbConfirmWriteToDwgOnImport, "chbConfirmWriteToDwgOnImport");
			this.chbConfirmWriteToDwgOnImport.Name = "chbConfirmWriteToDwgOnImport";
			this.chbConfirmWriteToDwgOnImport.UseVisualStyleBackColor = true;
			// 
			// chbAutoLogin
			// 
			resources.ApplyResources(this.chbAutoLogin, "chbAutoLogin");
			this.chbAutoLogin.Name = "chbAutoLogin";
			this.chbAutoLogin.UseVisualStyleBackColor = true;
			// 
			// tabGrid
			// 
			resources.ApplyResources(this.tabGrid, "tabGrid");
			this.tabGrid.Controls.Add(this.gbDecimal);
			this.tabGrid.Controls.Add(this.gbMisc);
			this.tabGrid.Controls.Add(this.gbGrid);
			this.tabGrid.Controls.Add(this.gbZoom);
			this.tabGrid.Name = "tabGrid";
			this.tabGrid.UseVisualStyleBackColor = true;
			// 
			// gbDecimal
			// 
			resources.ApplyResources(this.gbDecimal, "gbDecimal");
			this.gbDecimal.Controls.Add(label1);
			this.gbDecimal.Controls.Add(this.tbDecimalPlaces);
			this.gbDecimal.Name = "gbDecimal";
			this.gbDecimal.TabStop = false;
			// 
			// tbDecimalPlaces
			// 
			resources.ApplyResources(this.tbDecimalPlaces, "tbDecimalPlaces");
			this.tbDecimalPlaces.Name = "tbDecimalPlaces";
			// 
			// gbMisc
			// 
			resources.ApplyResources(this.gbMisc, "gbMisc");
			this.gbMisc.Controls.Add(this.chbEditableNonAttributeValue);
			this.gbMisc.Controls.Add(labelNonAttributeValue);
			this.gbMisc.Controls.Add(this.tbNonAttributeValue);
			this.gbMisc.Name = "gbMisc";
			this.gbMisc.TabStop = false;
			// 
			// chbEditableNonAttributeValue
			// 
			resources.ApplyResources(this.chbEditableNonAttributeValue, "chbEditableNonAttributeValue");
			this.chbEditableNonAttributeValue.Name = "chbEditableNonAttributeValue";
			this.chbEditableNonAttributeValue.UseVisualStyleBackColor = true;
			// 
			// tbNonAttributeValue
			// 
			resources.ApplyResources(this.tbNonAttributeValue, "tbNonAttributeValue");
			this.tbNonAttributeValue.Name = "tbNonAttributeValue";
			this.tbNonAttributeValue.ReadOnly = true;
			this.tbNonAttributeValue.TextChanged += new System.EventHandler(this.tbZoomSize_TextChanged);
			// 
			// gbGrid
			// 
			resources.ApplyResources(this.gbGrid, "gbGrid");
			this.gbGrid.Controls.Add(this.chbAllowCopyPaste);
			this.gbGrid.Controls.Add(this.chbAllowRightDrag);
			this.gbGrid.Controls.Add(this.chbZoomAfterEdit);
			this.gbGrid.Controls.Add(this.chbCellSelect);
			this.gbGrid.Controls.Add(this.chbAllowEdit);
			this.gbGrid.Name = "gbGrid";
			this.gbGrid.TabStop = false;
			// 
			// chbAllowCopyPaste
			// 
			resources.ApplyResources(this.chbAllowCopyPaste, "chbAllowCopyPaste");
			this.chbAllowCopyPaste.Name = "chbAllowCopyPaste";
			this.chbAllowCopyPaste.UseVisualStyleBackColor = true;
			this.chbAllowCopyPaste.CheckedChanged += new System.EventHandler(this.chbAllowCopyPaste_CheckedChanged);
			// 
			// chbAllowRightDrag
			// 
			resources.ApplyResources(this.chbAllowRightDrag, "chbAllowRightDrag");
			this.chbAllowRightDrag.Name = "chbAllowRightDrag";
			this.chbAllowRightDrag.UseVisualStyleBackColor = true;
			this.chbAllowRightDrag.CheckedChanged += new System.EventHandler(this.chbAllowRightDrag_CheckedChanged);
			// 
			// chbZoomAfterEdit
			// 
			resources.ApplyResources(this.chbZoomAfterEdit, "chbZoomAfterEdit");
			this.chbZoomAfterEdit.Name = "chbZoomAfterEdit";
			this.chbZoomAfterEdit.UseVisualStyleBackColor = true;
			this.chbZoomAfterEdit.CheckedChanged += new System.EventHandler(this.chbCellSelect_CheckedChanged);
			// 
			// chbCellSelect
			// 
			resources.ApplyResources(this.chbCellSelect, "chbCellSelect");
			this.chbCellSelect.Name = "chbCellSelect";
			this.chbCellSelect.UseVisualStyleBackColor = true;
			this.chbCellSelect.CheckedChanged += new System.EventHandler(this.chbCellSelect_CheckedChanged);
			// 
			// chbAllowEdit
			// 
			resources.ApplyResources(this.chbAllowEdit, "chbAllowEdit");
			this.chbAllowEdit.Name = "chbAllowEdit";
			this.chbAllowEdit.UseVisualStyleBackColor = true;
			this.chbAllowEdit.CheckedChanged += new System.EventHandler(this.chbAllowEdit_CheckedChanged);
			// 
			// gbZoom
			// 
			resources.ApplyResources(this.gbZoom, "gbZoom");
			this.gbZoom.Controls.Add(this.cbZoomXref);
			this.gbZoom.Controls.Add(this.tbZoomSize);
			this.gbZoom.Controls.Add(this.labelZoomXref);
			this.gbZoom.Controls.Add(this.labelZoomSize);
			this.gbZoom.Controls.Add(this.rbZoomInsertPoint);
			this.gbZoom.Controls.Add(this.rbZoomExtents);
			this.gbZoom.Name = "gbZoom";
			this.gbZoom.TabStop = false;
			// 
			// cbZoomXref
			// 
			resources.ApplyResources(this.cbZoomXref, "cbZoomXref");
			this.cbZoomXref.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbZoomXref.FormattingEnabled = true;
			this.cbZoomXref.Name = "cbZoomXref";
			this.cbZoomXref.SelectedIndexChanged += new System.EventHandler(this.cbZoomXref_SelectedIndexChanged);
			// 
			// tbZoomSize
			// 
			resources.ApplyResources(this.tbZoomSize, "tbZoomSize");
			this.tbZoomSize.Name = "tbZoomSize";
			this.tbZoomSize.TextChanged += new System.EventHandler(this.tbZoomSize_TextChanged);
			// 
			// labelZoomXref
			// 
			resources.ApplyResources(this.labelZoomXref, "labelZoomXref");
			this.labelZoomXref.Name = "labelZoomXref";
			// 
			// labelZoomSize
			// 
			resources.ApplyResources(this.labelZoomSize, "labelZoomSize");
			this.labelZoomSize.Name = "labelZoomSize";
			// 
			// rbZoomInsertPoint
			// 
			resources.ApplyResources(this.rbZoomInsertPoint, "rbZoomInsertPoint");
			this.rbZoomInsertPoint.Name = "rbZoomInsertPoint";
			this.rbZoomInsertPoint.TabStop = true;
			this.rbZoomInsertPoint.UseVisualStyleBackColor = true;
			this.rbZoomInsertPoint.CheckedChanged += new System.EventHandler(this.rbZoomInsertPoint_CheckedChanged);
			// 
			// rbZoomExtents
			// 
			resources.ApplyResources(this.rbZoomExtents, "rbZoomExtents");
			this.rbZoomExtents.Name = "rbZoomExtents";
			this.rbZoomExtents.TabStop = true;
			this.rbZoomExtents.UseVisualStyleBackColor = true;
			this.rbZoomExtents.CheckedChanged += new System.EventHandler(this.rbZoomExtents_CheckedChanged);
			// 
			// tabCurTable
			// 
			resources.ApplyResources(this.tabCurTable, "tabCurTable");
			this.tabCurTable.Controls.Add(this.butRemoveAll);
			this.tabCurTable.Controls.Add(this.butRemove);
			this.tabCurTable.Controls.Add(this.butAddAll);
			this.tabCurTable.Controls.Add(this.butAdd);
			this.tabCurTable.Controls.Add(this.lbLeft);
			this.tabCurTable.Controls.Add(this.lvRight);
			this.tabCurTable.Name = "tabCurTable";
			this.tabCurTable.UseVisualStyleBackColor = true;
			// 
			// butRemoveAll
			// 
			resources.ApplyResources(this.butRemoveAll, "butRemoveAll");
			this.butRemoveAll.Name = "butRemoveAll";
			this.butRemoveAll.UseVisualStyleBackColor = true;
			this.butRemoveAll.Click += new System.EventHandler(this.butRemove_Click);
			// 
			// butRemove
			// 
			resources.ApplyResources(this.butRemove, "butRemove");
			this.butRemove.Name = "butRemove";
			this.butRemove.UseVisualStyleBackColor = true;
			this.butRemove.Click += new System.EventHandler(this.butRemove_Click);
			// 
			// butAddAll
			// 
			resources.ApplyResources(this.butAddAll, "butAddAll");
			this.butAddAll.Name = "butAddAll";
			this.butAddAll.UseVisualStyleBackColor = true;
			this.butAddAll.Click += new System.EventHandler(this.butAdd_Click);
			// 
			// butAdd
			// 
			resources.ApplyResources(this.butAdd, "butAdd");
			this.butAdd.Name = "butAdd";
			this.butAdd.UseVisualStyleBackColor = true;
			this.butAdd.Click += new System.EventHandler(this.butAdd_Click);
			// 
			// lbLeft
			// 
			resources.ApplyResources(this.lbLeft, "lbLeft");
			this.lbLeft.FormattingEnabled = true;
			this.lbLeft.Name = "lbLeft";
			this.lbLeft.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lbLeft_MouseDoubleClick);
			// 
			// lvRight
			// 
			resources.ApplyResources(this.lvRight, "lvRight");
			this.lvRight.Name = "lvRight";
			this.lvRight.UseCompatibleStateImageBehavior = false;
			// 
			// butCancel
			// 
			resources.ApplyResources(this.butCancel, "butCancel");
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.Image = global::lantara.datamngr.Properties.Resources.imageCancel;
			this.butCancel.Name = "butCancel";
			this.butCancel.UseVisualStyleBackColor = true;
			// 
			// butOk
			// 
			resources.ApplyResources(this.butOk, "butOk");
			this.butOk.Image = global::lantara.datamngr.Properties.Resources.imageOk;
			this.butOk.Name = "butOk";
			this.butOk.UseVisualStyleBackColor = true;
			this.butOk.Click += new System.EventHandler(this.butOk_Click);
			// 
			// OptionsForm
			// 
			this.AcceptButton = this.butOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.butCancel;
			this.Controls.Add(this.butCancel);
			this.Controls.Add(this.butOk);
			this.Controls.Add(this.tabsPanel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.tabsPanel.ResumeLayout(false);
			this.tabMain.ResumeLayout(false);
			this.tabMain.PerformLayout();
			this.tabGrid.ResumeLayout(false);
			this.gbDecimal.ResumeLayout(false);
			this.gbDecimal.PerformLayout();
			this.gbMisc.ResumeLayout(false);
			this.gbMisc.PerformLayout();
			this.gbGrid.ResumeLayout(false);
			this.gbGrid.PerformLayout();
			this.gbZoom.ResumeLayout(false);
			this.gbZoom.PerformLayout();
			this.tabCurTable.ResumeLayout(false);
			this.ResumeLayout(false);

        }
    }
}
