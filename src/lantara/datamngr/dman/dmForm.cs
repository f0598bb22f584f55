using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using lantara.datamngr.Autocad;

namespace lantara.datamngr.dman {
    /// <summary>
    /// The data manager window: a grid of the blocks read from the active drawing and from added
    /// drawings, and one button for each operation of the plug-in. The grid is bound to dtData;
    /// each grid column's Tag holds its formula, so dm.Column2TagName finds the tag to write.
    /// </summary>
    public class dmForm : Form {
        private System.ComponentModel.IContainer components;
        private FlowLayoutPanel panelTop;
        private Label labelBlockMask;
        internal TextBox tbBlockMask;
        internal Button butRead;
        internal Button butAddDwg;
        internal Button butWrite;
        internal Button butSelect;
        internal Button butPick;
        internal Button butZoom;
        internal Button butMarks;
        internal Button butRemoveMarks;
        internal Button butProperties;
        internal Button butOptions;
        internal Button butExternalDwg;
        internal DataGridView dgvData;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel slStatus;

        internal DataTable dtData;
        // Formula of each table column by column name; DWG and the handle column have none.
        private Dictionary<string, string> m_mapFormula;
        // Drawings added with butAddDwg; a new read takes them again after the active drawing.
        private List<string> m_listFiles = new List<string>();
        private bool m_bVisibleButExternalDwg = false;

        public dmForm() {
            InitializeComponent();
            butExternalDwg.Visible = false;
            InitTable();
            BindGrid();
            ApplyGridOptions();
        }

        /// <summary>
        /// acad shows the button while background drawings are cached and hides it when the
        /// cache is emptied. The value is kept apart from Visible, which reads false while the
        /// window itself is hidden.
        /// </summary>
        public bool VisibleButExternalDwg {
            get { return m_bVisibleButExternalDwg; }
            set {
                m_bVisibleButExternalDwg = value;
                butExternalDwg.Visible = value;
            }
        }

        public string StatusText {
            set { slStatus.Text = value; }
        }

        /// <summary>
        /// Editing (and adding rows) needs a user whose role modifies data and the NoAllowEdit
        /// option off.
        /// </summary>
        internal void ApplyGridOptions() {
            bool bEdit = dbUtil.CurrentUser != null && dbUtil.CurrentUser.Role.IsDataModifier && !Option.GetGridBool("NoAllowEdit");
            dgvData.ReadOnly = !bEdit;
            dgvData.AllowUserToAddRows = bEdit;
            dgvData.SelectionMode = Option.GetGridBool("CellSelect") ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            dgvData.ClipboardCopyMode = Option.GetGridBool("AllowCopyPaste") ? DataGridViewClipboardCopyMode.EnableWithoutHeaderText : DataGridViewClipboardCopyMode.Disable;
        }

        #region DATA
        private void InitTable() {
            dtData = new DataTable("dmData");
            m_mapFormula = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            AddColumn("DWG", null);
            AddColumn("Layout", acad.FormulaLayout);
            AddColumn("BlockName", acad.FormulaBlockName);
            AddColumn("PointOrigin_X", acad.FormulaInsertX);
            AddColumn("PointOrigin_Y", acad.FormulaInsertY);
            AddColumn("PointOrigin_Z", acad.FormulaInsertZ);
            AddColumn("Layer", acad.FormulaLayer);
            AddColumn("Scale", acad.FormulaScale);
            AddColumn(dbUtil.DmColumnHandle, null);
        }

        /// <summary>
        /// A column already in the table keeps the formula it got first.
        /// </summary>
        private void AddColumn(string sName, string sFormula) {
            if (dtData.Columns.Contains(sName))
                return;
            dtData.Columns.Add(sName, typeof(string));
            if (sFormula != null)
                m_mapFormula[sName] = sFormula;
        }

        private void AddBlocks(List<CBlock> blockList) {
            foreach (CBlock pBlock in blockList) {
                if (pBlock == null)
                    continue;
                foreach (CAttrib att in pBlock.pAtribList)
                    AddColumn("ATT:" + att.tag, att.Formula);

                DataRow dr = dtData.NewRow();
                dr["DWG"] = pBlock.dwgName;
                dr["Layout"] = pBlock.layout;
                dr["BlockName"] = pBlock.blockName;
                dr["PointOrigin_X"] = su.Double2String(pBlock.pointOrigin.X);
                dr["PointOrigin_Y"] = su.Double2String(pBlock.pointOrigin.Y);
                dr["PointOrigin_Z"] = su.Double2String(pBlock.pointOrigin.Z);
                dr["Layer"] = pBlock.layer;
                dr["Scale"] = su.Double2String(pBlock.scale.X);
                dr[dbUtil.DmColumnHandle] = pBlock.handle.ToString();
                foreach (CAttrib att in pBlock.pAtribList)
                    dr["ATT:" + att.tag] = att.textString;
                dtData.Rows.Add(dr);
            }
        }

        /// <summary>
        /// Binds the grid again, so that it shows the table's new columns too. The rows read count
        /// as unchanged, so Write takes only the rows edited or added after.
        /// </summary>
        private void BindGrid() {
            dtData.AcceptChanges();
            dgvData.DataSource = null;
            dgvData.DataSource = dtData;
        }

        private CScanDbInfo NewScanInfo() {
            string sMask = tbBlockMask.Text.Trim();
            CScanDbInfo pScanInfo = new CScanDbInfo(sMask == "" ? "*" : sMask);
            pScanInfo.ReadAtrib = true;
            pScanInfo.ReadBlockRef = true;
            pScanInfo.ReadDynamicBlocks = true;
            pScanInfo.bFromModelSpace = true;
            pScanInfo.bFromLayouts = true;
            pScanInfo.bFromXref = true;
            return pScanInfo;
        }

        /// <summary>
        /// Reads the active drawing and then every added drawing into a new table.
        /// </summary>
        private void ReadAll() {
            try {
                gc.DebugMsg("dmForm ReadAll files=" + m_listFiles.Count.ToString());
                InitTable();
                AddBlocks(acadUtil.GetBlocks(acad.CurrentDB, NewScanInfo()));
                foreach (string sFile in m_listFiles)
                    AddBlocks(acadUtil.GetBlocks(acad.GetDatabase(sFile), NewScanInfo()));
                BindGrid();
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm ReadAll");
            }
        }

        /// <summary>
        /// Appends the blocks of the drawings to the table (read in the background and cached by
        /// acad.GetDatabase) and remembers them for the next read. A drawing already added is
        /// skipped.
        /// </summary>
        internal void AddDrawings(IEnumerable<string> files) {
            try {
                foreach (string sFile in files) {
                    if (su.ContainsList(m_listFiles, sFile))
                        continue;
                    gc.DebugMsg("dmForm AddDrawings " + sFile);
                    m_listFiles.Add(sFile);
                    AddBlocks(acadUtil.GetBlocks(acad.GetDatabase(sFile), NewScanInfo()));
                }
                BindGrid();
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm AddDrawings");
            }
        }

        /// <summary>
        /// The distinct rows of the selected cells, in grid order, without the new-row
        /// placeholder.
        /// </summary>
        private CDmRowsObject GetChosenRows() {
            List<DataGridViewRow> listRows = new List<DataGridViewRow>();
            HashSet<DataGridViewRow> setRows = new HashSet<DataGridViewRow>();
            foreach (DataGridViewCell cell in dgvData.SelectedCells) {
                DataGridViewRow row = cell.OwningRow;
                if (!row.IsNewRow && setRows.Add(row))
                    listRows.Add(row);
            }
            listRows.Sort((a, b) => a.Index.CompareTo(b.Index));
            return new CDmRowsObject(dgvData, listRows);
        }
        #endregion DATA

        #region BUTTONS
        private void butRead_Click(object sender, EventArgs e) {
            m_listFiles.Clear();
            ReadAll();
        }

        private void butAddDwg_Click(object sender, EventArgs e) {
            using (OpenFileDialog dlg = new OpenFileDialog()) {
                dlg.Multiselect = true;
                dlg.Filter = "DWG (*.dwg)|*.dwg|*.*|*.*";
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    AddDrawings(dlg.FileNames);
            }
        }

        /// <summary>
        /// Changed rows with a handle are written to their blocks; rows without one are inserted as new
        /// blocks, after a question unless NoConfirmWriteToDwg is set. Then everything is read
        /// again.
        /// </summary>
        private void butWrite_Click(object sender, EventArgs e) {
            try {
                dgvData.EndEdit();
                List<DataGridViewRow> listRows = new List<DataGridViewRow>();
                DataTable dtNew = dtData.Clone();
                foreach (DataGridViewRow row in dgvData.Rows) {
                    DataRowView drv = row.DataBoundItem as DataRowView;
                    if (row.IsNewRow || drv == null || drv.Row.RowState == DataRowState.Unchanged)
                        continue;
                    if (su.String2Long(dm.GetCellValue(row, dbUtil.DmColumnHandle)) != 0) {
                        listRows.Add(row);
                        continue;
                    }
                    DataRow dr = dtNew.NewRow();
                    foreach (DataColumn col in dtNew.Columns)
                        dr[col] = dm.GetCellValue(row, col.ColumnName);
                    dtNew.Rows.Add(dr);
                }
                gc.DebugMsg("dmForm Write rows=" + listRows.Count.ToString() + " new=" + dtNew.Rows.Count.ToString());
                if (listRows.Count > 0)
                    acadUtil.WriteToDwg(new CDmRowsObject(dgvData, listRows));
                if (dtNew.Rows.Count > 0 && (Option.GetLastBool("NoConfirmWriteToDwg") || su.YesNo(string.Format(gc.S("Insert_new_rows_1"), dtNew.Rows.Count))))
                    acadUtil.InsertBlocksFromDataTable(dtNew);
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm Write");
            }
            ReadAll();
        }

        private void butSelect_Click(object sender, EventArgs e) {
            acadUtil.Select(GetChosenRows());
        }

        /// <summary>
        /// Selects the grid rows of the blocks picked in the active drawing.
        /// </summary>
        private void butPick_Click(object sender, EventArgs e) {
            try {
                List<long> listHandles = acadUtil.GetSelectedObjects();
                string sDwg = acad.GetFileName(acad.CurrentDB);
                dgvData.ClearSelection();
                foreach (DataGridViewRow row in dgvData.Rows) {
                    if (!row.IsNewRow && su.Equals(dm.GetDwgPath(row), sDwg)
                            && listHandles.Contains(su.String2Long(dm.GetCellValue(row, dbUtil.DmColumnHandle))))
                        SelectRow(row);
                }
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm Pick");
            }
        }

        /// <summary>
        /// A whole row can be selected only in FullRowSelect mode; in CellSelect mode its cells are.
        /// </summary>
        private void SelectRow(DataGridViewRow row) {
            if (dgvData.SelectionMode == DataGridViewSelectionMode.FullRowSelect) {
                row.Selected = true;
                return;
            }
            foreach (DataGridViewCell cell in row.Cells)
                cell.Selected = true;
        }

        private void butZoom_Click(object sender, EventArgs e) {
            CDmRowsObject pRows = GetChosenRows();
            if (pRows.Rows.Count > 0)
                acadUtil.Zoom(pRows.Rows[0]);
        }

        private void butMarks_Click(object sender, EventArgs e) {
            acadUtil.MarksCreate(GetChosenRows());
        }

        private void butRemoveMarks_Click(object sender, EventArgs e) {
            acadUtil.MarksRemove(GetChosenRows());
        }

        /// <summary>
        /// The first PropEnt carries the block values and the by-definition choice; one more
        /// follows for each attribute row the user changed.
        /// </summary>
        private void butProperties_Click(object sender, EventArgs e) {
            try {
                CDmRowsObject pRows = GetChosenRows();
                if (pRows.Rows.Count == 0)
                    return;
                using (BlockPropertiesForm dlg = new BlockPropertiesForm(pRows)) {
                    if (dlg.ShowDialog(this) != DialogResult.OK)
                        return;
                    List<PropEnt> listProp = new List<PropEnt>();
                    listProp.Add(new PropEnt(dlg, dlg.NoModifyByDef));
                    foreach (DataGridViewRow row in dlg.ChangedAttributeRows)
                        listProp.Add(new PropEnt(dlg, row));
                    acadUtil.ModifyProperties(pRows, listProp);
                }
                ReadAll();
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm Properties");
            }
        }

        private void butOptions_Click(object sender, EventArgs e) {
            using (OptionsForm dlg = new OptionsForm("")) {
                dlg.ShowDialog(this);
            }
            ApplyGridOptions();
        }

        /// <summary>
        /// Yes saves and closes the background drawings, No discards them, Cancel leaves them.
        /// </summary>
        private void butExternalDwg_Click(object sender, EventArgs e) {
            List<string> list = acad.ExtDwgGetList();
            DialogResult ret = su.YesNoCancel(this, string.Format(gc.S("External_drawings_list_1"), string.Join("\n", list)));
            if (ret == DialogResult.Yes)
                acad.ExtDwgClear();
            else if (ret == DialogResult.No)
                acad.ExtDwgQuitAll();
        }
        #endregion BUTTONS

        #region GRID
        /// <summary>
        /// Binding generates the grid columns (again when the window is first shown), so each
        /// time they get their formulas and the handle column is hidden.
        /// </summary>
        private void dgvData_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e) {
            foreach (DataGridViewColumn col in dgvData.Columns) {
                string sFormula;
                if (m_mapFormula.TryGetValue(col.Name, out sFormula))
                    col.Tag = sFormula;
            }
            if (dgvData.Columns.Contains(dbUtil.DmColumnHandle))
                dgvData.Columns[dbUtil.DmColumnHandle].Visible = false;
        }

        private void dgvData_DefaultValuesNeeded(object sender, DataGridViewRowEventArgs e) {
            e.Row.Cells["DWG"].Value = acad.CurrentFileName;
            e.Row.Cells["Layout"].Value = "Model";
        }

        /// <summary>
        /// A column whose formula has allowed values (a dynamic property) offers them while the
        /// cell is typed. The editing TextBox is shared by all cells, so other cells switch it off.
        /// </summary>
        private void dgvData_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e) {
            TextBox tb = e.Control as TextBox;
            if (tb == null)
                return;
            tb.AutoCompleteMode = AutoCompleteMode.None;
            try {
                DataGridViewCell cell = dgvData.CurrentCell;
                if (CAttrib.Formula2AllowedValuesCount(cell.OwningColumn.Tag as string) <= 0)
                    return;
                List<string> list = acadUtil.Cell2List(cell);
                if (list == null)
                    return;
                AutoCompleteStringCollection values = new AutoCompleteStringCollection();
                values.AddRange(list.ToArray());
                tb.AutoCompleteCustomSource = values;
                tb.AutoCompleteMode = AutoCompleteMode.SuggestAppend;
                tb.AutoCompleteSource = AutoCompleteSource.CustomSource;
            } catch (Exception ex) {
                gc.DebugError(ex, "dmForm EditingControlShowing");
            }
        }

        /// <summary>
        /// An attribute with a field is not typed: the field dialog edits it, and the new text
        /// goes into the cell.
        /// </summary>
        private void dgvData_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e) {
            string sFormula = dgvData.Columns[e.ColumnIndex].Tag as string;
            if (!CAttrib.Formula2HasField(sFormula))
                return;
            e.Cancel = true;
            DataGridViewRow row = dgvData.Rows[e.RowIndex];
            string sText = "";
            long lHandle = su.String2Long(dm.GetCellValue(row, dbUtil.DmColumnHandle));
            if (acadUtil.EditFieldCode(dm.GetDwgPath(row), lHandle, CAttrib.Formula2TagName(sFormula), this, ref sText))
                row.Cells[e.ColumnIndex].Value = sText;
        }

        /// <summary>
        /// Mono's grid adds an item to the bound table when its new row is entered, never commits
        /// it and throws when the row is left. There a table row is added instead, the current cell
        /// moves onto it and it gets the default values (Mono raises no DefaultValuesNeeded). The
        /// grid also enters its new row while it still follows a row added to an empty table.
        /// </summary>
        private class DmGridView : DataGridView {
            protected override void OnUserAddedRow(DataGridViewRowEventArgs e) {
                if (Type.GetType("Mono.Runtime") == null) {
                    base.OnUserAddedRow(e);
                    return;
                }
                try {
                    DataTable dt = (DataTable)DataSource;
                    if (Rows.Count != dt.DefaultView.Count + 1)
                        return;
                    gc.DebugMsg("dmForm new row");
                    dt.Rows.Add(dt.NewRow());
                    CurrentCell = Rows[NewRowIndex - 1].Cells[CurrentCell.ColumnIndex];
                    OnDefaultValuesNeeded(new DataGridViewRowEventArgs(CurrentRow));
                } catch (Exception ex) {
                    gc.DebugError(ex, "dmForm UserAddedRow");
                }
            }
        }
        #endregion GRID

        /// <summary>
        /// The one window is kept in gc.DmForm and shown again by the eakl_datam command, so the
        /// user's close only hides it.
        /// </summary>
        private void dmForm_FormClosing(object sender, FormClosingEventArgs e) {
            if (e.CloseReason == CloseReason.UserClosing) {
                e.Cancel = true;
                Hide();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dmForm));
            this.panelTop = new System.Windows.Forms.FlowLayoutPanel();
            this.labelBlockMask = new System.Windows.Forms.Label();
            this.tbBlockMask = new System.Windows.Forms.TextBox();
            this.butRead = new System.Windows.Forms.Button();
            this.butAddDwg = new System.Windows.Forms.Button();
            this.butWrite = new System.Windows.Forms.Button();
            this.butSelect = new System.Windows.Forms.Button();
            this.butPick = new System.Windows.Forms.Button();
            this.butZoom = new System.Windows.Forms.Button();
            this.butMarks = new System.Windows.Forms.Button();
            this.butRemoveMarks = new System.Windows.Forms.Button();
            this.butProperties = new System.Windows.Forms.Button();
            this.butOptions = new System.Windows.Forms.Button();
            this.butExternalDwg = new System.Windows.Forms.Button();
            this.dgvData = new DmGridView();
            this.statusStrip = new System.Windows.Forms.StatusStrip();
            this.slStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelTop.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).BeginInit();
            this.statusStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // panelTop
            // 
            resources.ApplyResources(this.panelTop, "panelTop");
            this.panelTop.Controls.Add(this.labelBlockMask);
            this.panelTop.Controls.Add(this.tbBlockMask);
            this.panelTop.Controls.Add(this.butRead);
            this.panelTop.Controls.Add(this.butAddDwg);
            this.panelTop.Controls.Add(this.butWrite);
            this.panelTop.Controls.Add(this.butSelect);
            this.panelTop.Controls.Add(this.butPick);
            this.panelTop.Controls.Add(this.butZoom);
            this.panelTop.Controls.Add(this.butMarks);
            this.panelTop.Controls.Add(this.butRemoveMarks);
            this.panelTop.Controls.Add(this.butProperties);
            this.panelTop.Controls.Add(this.butOptions);
            this.panelTop.Controls.Add(this.butExternalDwg);
            this.panelTop.Name = "panelTop";
            // 
            // labelBlockMask
            // 
            resources.ApplyResources(this.labelBlockMask, "labelBlockMask");
            this.labelBlockMask.Name = "labelBlockMask";
            // 
            // tbBlockMask
            // 
            resources.ApplyResources(this.tbBlockMask, "tbBlockMask");
            this.tbBlockMask.Name = "tbBlockMask";
            // 
            // butRead
            // 
            resources.ApplyResources(this.butRead, "butRead");
            this.butRead.Name = "butRead";
            this.butRead.UseVisualStyleBackColor = true;
            this.butRead.Click += new System.EventHandler(this.butRead_Click);
            // 
            // butAddDwg
            // 
            resources.ApplyResources(this.butAddDwg, "butAddDwg");
            this.butAddDwg.Name = "butAddDwg";
            this.butAddDwg.UseVisualStyleBackColor = true;
            this.butAddDwg.Click += new System.EventHandler(this.butAddDwg_Click);
            // 
            // butWrite
            // 
            resources.ApplyResources(this.butWrite, "butWrite");
            this.butWrite.Name = "butWrite";
            this.butWrite.UseVisualStyleBackColor = true;
            this.butWrite.Click += new System.EventHandler(this.butWrite_Click);
            // 
            // butSelect
            // 
            resources.ApplyResources(this.butSelect, "butSelect");
            this.butSelect.Name = "butSelect";
            this.butSelect.UseVisualStyleBackColor = true;
            this.butSelect.Click += new System.EventHandler(this.butSelect_Click);
            // 
            // butPick
            // 
            resources.ApplyResources(this.butPick, "butPick");
            this.butPick.Name = "butPick";
            this.butPick.UseVisualStyleBackColor = true;
            this.butPick.Click += new System.EventHandler(this.butPick_Click);
            // 
            // butZoom
            // 
            resources.ApplyResources(this.butZoom, "butZoom");
            this.butZoom.Name = "butZoom";
            this.butZoom.UseVisualStyleBackColor = true;
            this.butZoom.Click += new System.EventHandler(this.butZoom_Click);
            // 
            // butMarks
            // 
            resources.ApplyResources(this.butMarks, "butMarks");
            this.butMarks.Name = "butMarks";
            this.butMarks.UseVisualStyleBackColor = true;
            this.butMarks.Click += new System.EventHandler(this.butMarks_Click);
            // 
            // butRemoveMarks
            // 
            resources.ApplyResources(this.butRemoveMarks, "butRemoveMarks");
            this.butRemoveMarks.Name = "butRemoveMarks";
            this.butRemoveMarks.UseVisualStyleBackColor = true;
            this.butRemoveMarks.Click += new System.EventHandler(this.butRemoveMarks_Click);
            // 
            // butProperties
            // 
            resources.ApplyResources(this.butProperties, "butProperties");
            this.butProperties.Name = "butProperties";
            this.butProperties.UseVisualStyleBackColor = true;
            this.butProperties.Click += new System.EventHandler(this.butProperties_Click);
            // 
            // butOptions
            // 
            resources.ApplyResources(this.butOptions, "butOptions");
            this.butOptions.Name = "butOptions";
            this.butOptions.UseVisualStyleBackColor = true;
            this.butOptions.Click += new System.EventHandler(this.butOptions_Click);
            // 
            // butExternalDwg
            // 
            resources.ApplyResources(this.butExternalDwg, "butExternalDwg");
            this.butExternalDwg.Name = "butExternalDwg";
            this.butExternalDwg.UseVisualStyleBackColor = true;
            this.butExternalDwg.Click += new System.EventHandler(this.butExternalDwg_Click);
            // 
            // dgvData
            // 
            this.dgvData.AllowUserToDeleteRows = false;
            this.dgvData.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            resources.ApplyResources(this.dgvData, "dgvData");
            this.dgvData.Name = "dgvData";
            this.dgvData.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.dgvData_CellBeginEdit);
            this.dgvData.DataBindingComplete += new System.Windows.Forms.DataGridViewBindingCompleteEventHandler(this.dgvData_DataBindingComplete);
            this.dgvData.DefaultValuesNeeded += new System.Windows.Forms.DataGridViewRowEventHandler(this.dgvData_DefaultValuesNeeded);
            this.dgvData.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.dgvData_EditingControlShowing);
            // 
            // statusStrip
            // 
            this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.slStatus});
            resources.ApplyResources(this.statusStrip, "statusStrip");
            this.statusStrip.Name = "statusStrip";
            // 
            // slStatus
            // 
            this.slStatus.Name = "slStatus";
            resources.ApplyResources(this.slStatus, "slStatus");
            this.slStatus.Spring = true;
            this.slStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // dmForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.dgvData);
            this.Controls.Add(this.panelTop);
            this.Controls.Add(this.statusStrip);
            this.Name = "dmForm";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.dmForm_FormClosing);
            this.panelTop.ResumeLayout(false);
            this.panelTop.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvData)).EndInit();
            this.statusStrip.ResumeLayout(false);
            this.statusStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
