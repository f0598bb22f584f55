/*
 * Shows the shared properties of the chosen blocks and their attributes for editing, and exposes
 * the edited controls and accessors for the caller to read after OK. The constructor fills the
 * layer, text style and mode lists first, then the block fields from PropEnt.GetBlockValues, then
 * one grid row per attribute from PropEnt.GetAttribValues, merging those attribute values into the
 * text fields. Grid columns grow with every attribute key seen. bLoaded stays false until the
 * constructor ends, so filling the grid is not recorded in listChangedRows as a user edit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Teigha.Colors;
using Teigha.DatabaseServices;
using lantara.datamngr.Autocad;

namespace lantara.datamngr {
    /// <summary>
    /// Properties of the chosen blocks and their attributes. A value that differs among the blocks
    /// shows dm.VAL_VARIOUS and, like an empty field or an indeterminate check box, is left
    /// unchanged by PropEnt. The upper fields go to the block (when "Block" is checked) and to the
    /// checked attributes; an edited grid row changes its own attribute.
    /// </summary>
    public class BlockPropertiesForm : Form {
        private System.ComponentModel.IContainer components;
        private CheckBox chbBlock;
        private Label labelBlockName;
        private TextBox tbBlockName;
        private GroupBox gbBlock;
        private Label labelLocationX;
        /// <summary>
        /// Public so the caller can read the edited text directly after the dialog closes.
        /// </summary>
        public TextBox tbLocationX;
        private Label labelLocationY;
        public TextBox tbLocationY;
        private Label labelLocationZ;
        public TextBox tbLocationZ;
        private Label labelScale;
        public TextBox tbScale;
        private Label labelRotation;
        public TextBox tbRotation;
        private Label labelLayer;
        public ComboBox cbLayer;
        private Label labelColor;
        /// <summary>
        /// Its Tag holds the chosen Teigha colour, and its Text shows that colour or the various
        /// marker.
        /// </summary>
        public Button butColor;
        public CheckBox chbVisible;
        private GroupBox gbText;
        private Label labelTextStyle;
        public ComboBox cbTextStyle;
        private Label labelSize;
        public TextBox tbSize;
        private Label labelWidthFactor;
        public TextBox tbWidthFactor;
        private Label labelOblique;
        public TextBox tbOblique;
        private Label labelThickness;
        public TextBox tbThickness;
        private Label labelHorizontalMode;
        public ComboBox cbHorizontalMode;
        private Label labelVerticalMode;
        public ComboBox cbVerticalMode;
        private Label labelJustify;
        public ComboBox cbJustify;
        public CheckBox chbMirrorX;
        public CheckBox chbMirrorY;
        private Label labelAttributes;
        private DataGridView dgvAttributes;
        private DataGridViewCheckBoxColumn colCheck;
        private CheckBox chbByDefinition;
        private Button butOk;
        private Button butCancel;
        /// <summary>
        /// False while the constructor fills the controls; dgvAttributes_CellValueChanged ignores
        /// events until it turns true.
        /// </summary>
        private bool bLoaded = false;
        /// <summary>
        /// Rows the user edited, each listed once, in the order they were first edited.
        /// </summary>
        private List<DataGridViewRow> listChangedRows = new List<DataGridViewRow>();

        public BlockPropertiesForm(CDmRowsObject pRows) {
            InitializeComponent();
            Option.RestoreWindowStatus(this, "BlockPropertiesForm");
            try {
                cbHorizontalMode.Items.AddRange(Enum.GetNames(typeof(TextHorizontalMode)));
                cbVerticalMode.Items.AddRange(Enum.GetNames(typeof(TextVerticalMode)));
                cbJustify.Items.AddRange(Enum.GetNames(typeof(AttachmentPoint)));
                // Layers and text styles from all files are merged, with duplicates left out.
                foreach (CDmRowObjectMulti rowMulti in pRows.Rows) {
                    Database pDb = acad.GetDatabase(rowMulti.File);
                    AddItems(cbLayer, acadUtil.GetLayers(pDb));
                    AddItems(cbTextStyle, acadUtil.GetTextStyles(pDb));
                }

                List<CBlock> blocks = acadUtil.DmRows2BlockList(pRows);
                Dictionary<string, string> dicBlock = PropEnt.GetBlockValues(blocks);
                tbBlockName.Text = Value(dicBlock, "blockname");
                tbLocationX.Text = Value(dicBlock, "pointx");
                tbLocationY.Text = Value(dicBlock, "pointy");
                tbLocationZ.Text = Value(dicBlock, "pointz");
                tbScale.Text = Value(dicBlock, "scale");
                tbRotation.Text = Value(dicBlock, "rotation");
                cbLayer.Text = Value(dicBlock, "layer");
                SetCheck(chbVisible, Value(dicBlock, "visible"));
                string sColorIndex = Value(dicBlock, "colorindex");
                string sColor = Value(dicBlock, "color");
                // A various value in either the index or the colour shows the marker without
                // setting Tag; when both are empty, the button keeps its designer caption and Tag
                // stays null.
                if (dm.IsValueVar(sColorIndex) || dm.IsValueVar(sColor)) {
                    butColor.Text = dm.VAL_VARIOUS;
                } else if (sColorIndex != "" || sColor != "") {
                    SetColor(PropEnt.StringToColor(sColorIndex, sColor));
                }

                Dictionary<string, Dictionary<string, string>> dicAttribs = PropEnt.GetAttribValues(blocks);
                // Each key keeps the first attribute's value until another attribute differs,
                // after which it holds the various marker; for example heights 2.5 and 2.5 give
                // 2.5, while 2.5 and 3 give the marker.
                Dictionary<string, string> dicCommon = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                // Added first so tag and textstring lead the grid, right after the check column.
                AddColumn("tag");
                AddColumn("textstring");
                foreach (Dictionary<string, string> dicAtt in dicAttribs.Values) {
                    List<object> values = new List<object>();
                    // Fills the check column, unchecked.
                    values.Add(false);
                    foreach (string sKey in dicAtt.Keys) {
                        // A key not seen before adds a column; rows added earlier get no value in
                        // it.
                        AddColumn(sKey);
                        if (!dicCommon.ContainsKey(sKey))
                            dicCommon.Add(sKey, dicAtt[sKey]);
                        else if (dicCommon[sKey] != dicAtt[sKey])
                            dicCommon[sKey] = dm.VAL_VARIOUS;
                    }
                    // Cells follow the current column order, and Value gives an empty string for a
                    // key this attribute lacks.
                    foreach (DataGridViewColumn col in dgvAttributes.Columns) {
                        if (col != colCheck)
                            values.Add(Value(dicAtt, col.Name));
                    }
                    dgvAttributes.Rows.Add(values.ToArray());
                }
                // A key found in only some attributes still shows the value those attributes
                // share.
                cbTextStyle.Text = Value(dicCommon, "textstyle");
                tbSize.Text = Value(dicCommon, "height");
                tbWidthFactor.Text = Value(dicCommon, "widthfactor");
                tbOblique.Text = Value(dicCommon, "oblique");
                tbThickness.Text = Value(dicCommon, "thickness");
                cbHorizontalMode.Text = Value(dicCommon, "horizontalmode");
                cbVerticalMode.Text = Value(dicCommon, "verticalmode");
                cbJustify.Text = Value(dicCommon, "justify");
                SetCheck(chbMirrorX, Value(dicCommon, "ismirroredx"));
                SetCheck(chbMirrorY, Value(dicCommon, "ismirroredy"));
            } catch (Exception ex) {
                gc.DebugError(ex, "BlockPropertiesForm");
            }
            // Set even when loading failed, so later grid edits are still tracked.
            bLoaded = true;
        }

        public List<string> CheckedAttributes {
            get {
                List<string> list = new List<string>();
                foreach (DataGridViewRow row in dgvAttributes.Rows) {
                    // true.Equals tolerates a null or never-toggled cell without needing a cast.
                    if (true.Equals(row.Cells[colCheck.Index].Value))
                        list.Add(GetValue(row, "tag"));
                }
                return list;
            }
        }
        public bool IsCheckedBlock { get { return chbBlock.Checked; } }
        public bool NoModifyByDef { get { return !chbByDefinition.Checked; } }
        public List<DataGridViewRow> ChangedAttributeRows { get { return listChangedRows; } }

        public string GetValue(DataGridViewRow row, string key) {
            return dm.GetCellValue(row, key);
        }

        /// <summary>
        /// The row's colour, or null when neither the index nor the colour is given; an empty or
        /// various index takes the colour column's text.
        /// </summary>
        public Color GetColor(DataGridViewRow row) {
            string sColorIndex = GetValue(row, "colorindex");
            string sColor = GetValue(row, "color");
            // When both the colour and the index count as empty, both end up as "" and the method
            // returns null.
            if (PropEnt.IsEmpty(sColor)) sColor = "";
            if (PropEnt.IsEmpty(sColorIndex)) sColorIndex = sColor;
            if (sColorIndex == "") return null;
            return PropEnt.StringToColor(sColorIndex, sColor);
        }

        /// <summary>
        /// A missing key gives an empty string, which the field shows as blank.
        /// </summary>
        private static string Value(Dictionary<string, string> dic, string sKey) {
            string s;
            if (dic.TryGetValue(sKey, out s)) return su.ToString(s);
            return "";
        }

        /// <summary>
        /// Items.Contains compares strings case-sensitively, and the list keeps the order in which
        /// items were first seen.
        /// </summary>
        private static void AddItems(ComboBox cb, List<string> list) {
            foreach (string s in list) {
                if (!cb.Items.Contains(s))
                    cb.Items.Add(s);
            }
        }

        /// <summary>
        /// Columns are named by key, so Contains finds one already added; only the tag column is
        /// read-only, so CheckedAttributes returns the tags as they were loaded.
        /// </summary>
        private void AddColumn(string sKey) {
            if (dgvAttributes.Columns.Contains(sKey)) return;
            int i = dgvAttributes.Columns.Add(sKey, sKey);
            dgvAttributes.Columns[i].ReadOnly = (sKey == "tag");
        }

        /// <summary>
        /// "1" checks, "0" unchecks, anything else (various, empty) leaves the box indeterminate.
        /// </summary>
        private static void SetCheck(CheckBox chb, string s) {
            if (s == "1") chb.CheckState = CheckState.Checked;
            else if (s == "0") chb.CheckState = CheckState.Unchecked;
            else chb.CheckState = CheckState.Indeterminate;
        }

        private void SetColor(Color color) {
            // Tag keeps the Teigha colour so butColor_Click can start the dialog from it.
            butColor.Tag = color;
            butColor.Text = PropEnt.ColorToString(color);
        }

        private void butColor_Click(object sender, EventArgs e) {
            using (ColorDialog dlg = new ColorDialog()) {
                // Tag is null when the blocks had no common colour; the dialog then opens with its
                // default colour.
                Color color = butColor.Tag as Color;
                if (color != null)
                    dlg.Color = System.Drawing.Color.FromArgb(color.Red, color.Green, color.Blue);
                if (dlg.ShowDialog(this) == DialogResult.OK)
                    SetColor(Color.FromColor(dlg.Color));
            }
        }

        private void dgvAttributes_CellValueChanged(object sender, DataGridViewCellEventArgs e) {
            // Skips changes made while loading, header cells and check toggles, so only value
            // edits mark a row as changed.
            if (!bLoaded || e.RowIndex < 0 || e.ColumnIndex == colCheck.Index) return;
            DataGridViewRow row = dgvAttributes.Rows[e.RowIndex];
            if (!listChangedRows.Contains(row))
                listChangedRows.Add(row);
        }

        private void butOk_Click(object sender, EventArgs e) {
            // Commits a cell still being edited so its change event fires and the row is recorded
            // before the dialog closes.
            dgvAttributes.EndEdit();
            Option.SaveWindowStatus(this, "BlockPropertiesForm");
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlockPropertiesForm));
            this.chbBlock = new System.Windows.Forms.CheckBox();
            this.labelBlockName = new System.Windows.Forms.Label();
            this.tbBlockName = new System.Windows.Forms.TextBox();
            this.gbBlock = new System.Windows.Forms.GroupBox();
            this.labelLocationX = new System.Windows.Forms.Label();
            this.tbLocationX = new System.Windows.Forms.TextBox();
            this.labelLocationY = new System.Windows.Forms.Label();
            this.tbLocationY = new System.Windows.Forms.TextBox();
            this.labelLocationZ = new System.Windows.Forms.Label();
            this.tbLocationZ = new System.Windows.Forms.TextBox();
            this.labelScale = new System.Windows.Forms.Label();
            this.tbScale = new System.Windows.Forms.TextBox();
            this.labelRotation = new System.Windows.Forms.Label();
            this.tbRotation = new System.Windows.Forms.TextBox();
            this.labelLayer = new System.Windows.Forms.Label();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.labelColor = new System.Windows.Forms.Label();
            this.butColor = new System.Windows.Forms.Button();
            this.chbVisible = new System.Windows.Forms.CheckBox();
            this.gbText = new System.Windows.Forms.GroupBox();
            this.labelTextStyle = new System.Windows.Forms.Label();
            this.cbTextStyle = new System.Windows.Forms.ComboBox();
            this.labelSize = new System.Windows.Forms.Label();
            this.tbSize = new System.Windows.Forms.TextBox();
            this.labelWidthFactor = new System.Windows.Forms.Label();
            this.tbWidthFactor = new System.Windows.Forms.TextBox();
            this.labelOblique = new System.Windows.Forms.Label();
            this.tbOblique = new System.Windows.Forms.TextBox();
            this.labelThickness = new System.Windows.Forms.Label();
            this.tbThickness = new System.Windows.Forms.TextBox();
            this.labelHorizontalMode = new System.Windows.Forms.Label();
            this.cbHorizontalMode = new System.Windows.Forms.ComboBox();
            this.labelVerticalMode = new System.Windows.Forms.Label();
            this.cbVerticalMode = new System.Windows.Forms.ComboBox();
            this.labelJustify = new System.Windows.Forms.Label();
            this.cbJustify = new System.Windows.Forms.ComboBox();
            this.chbMirrorX = new System.Windows.Forms.CheckBox();
            this.chbMirrorY = new System.Windows.Forms.CheckBox();
            this.labelAttributes = new System.Windows.Forms.Label();
            this.dgvAttributes = new System.Windows.Forms.DataGridView();
            this.colCheck = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.chbByDefinition = new System.Windows.Forms.CheckBox();
            this.butOk = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            this.gbBlock.SuspendLayout();
            this.gbText.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAttributes)).BeginInit();
            this.SuspendLayout();
            // 
            // chbBlock
            // 
            resources.ApplyResources(this.chbBlock, "chbBlock");
            this.chbBlock.Checked = true;
            this.chbBlock.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chbBlock.Name = "chbBlock";
            this.chbBlock.UseVisualStyleBackColor = true;
            // 
            // labelBlockName
            // 
            resources.ApplyResources(this.labelBlockName, "labelBlockName");
            this.labelBlockName.Name = "labelBlockName";
            // 
            // tbBlockName
            // 
            resources.ApplyResources(this.tbBlockName, "tbBlockName");
            this.tbBlockName.Name = "tbBlockName";
            this.tbBlockName.ReadOnly = true;
            // 
            // gbBlock
            // 
            resources.ApplyResources(this.gbBlock, "gbBlock");
            this.gbBlock.Controls.Add(this.labelLocationX);
            this.gbBlock.Controls.Add(this.tbLocationX);
            this.gbBlock.Controls.Add(this.labelLocationY);
            this.gbBlock.Controls.Add(this.tbLocationY);
            this.gbBlock.Controls.Add(this.labelLocationZ);
            this.gbBlock.Controls.Add(this.tbLocationZ);
            this.gbBlock.Controls.Add(this.labelScale);
            this.gbBlock.Controls.Add(this.tbScale);
            this.gbBlock.Controls.Add(this.labelRotation);
            this.gbBlock.Controls.Add(this.tbRotation);
            this.gbBlock.Controls.Add(this.labelLayer);
            this.gbBlock.Controls.Add(this.cbLayer);
            this.gbBlock.Controls.Add(this.labelColor);
            this.gbBlock.Controls.Add(this.butColor);
            this.gbBlock.Controls.Add(this.chbVisible);
            this.gbBlock.Name = "gbBlock";
            this.gbBlock.TabStop = false;
            // 
            // labelLocationX
            // 
            resources.ApplyResources(this.labelLocationX, "labelLocationX");
            this.labelLocationX.Name = "labelLocationX";
            // 
            // tbLocationX
            // 
            resources.ApplyResources(this.tbLocationX, "tbLocationX");
            this.tbLocationX.Name = "tbLocationX";
            // 
            // labelLocationY
            // 
            resources.ApplyResources(this.labelLocationY, "labelLocationY");
            this.labelLocationY.Name = "labelLocationY";
            // 
            // tbLocationY
            // 
            resources.ApplyResources(this.tbLocationY, "tbLocationY");
            this.tbLocationY.Name = "tbLocationY";
            // 
            // labelLocationZ
            // 
            resources.ApplyResources(this.labelLocationZ, "labelLocationZ");
            this.labelLocationZ.Name = "labelLocationZ";
            // 
            // tbLocationZ
            // 
            resources.ApplyResources(this.tbLocationZ, "tbLocationZ");
            this.tbLocationZ.Name = "tbLocationZ";
            // 
            // labelScale
            // 
            resources.ApplyResources(this.labelScale, "labelScale");
            this.labelScale.Name = "labelScale";
            // 
            // tbScale
            // 
            resources.ApplyResources(this.tbScale, "tbScale");
            this.tbScale.Name = "tbScale";
            // 
            // labelRotation
            // 
            resources.ApplyResources(this.labelRotation, "labelRotation");
            this.labelRotation.Name = "labelRotation";
            // 
            // tbRotation
            // 
            resources.ApplyResources(this.tbRotation, "tbRotation");
            this.tbRotation.Name = "tbRotation";
            // 
            // labelLayer
            // 
            resources.ApplyResources(this.labelLayer, "labelLayer");
            this.labelLayer.Name = "labelLayer";
            // 
            // cbLayer
            // 
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.FormattingEnabled = true;
            this.cbLayer.Name = "cbLayer";
            // 
            // labelColor
            // 
            resources.ApplyResources(this.labelColor, "labelColor");
            this.labelColor.Name = "labelColor";
            // 
            // butColor
            // 
            resources.ApplyResources(this.butColor, "butColor");
            this.butColor.Name = "butColor";
            this.butColor.UseVisualStyleBackColor = true;
            this.butColor.Click += new System.EventHandler(this.butColor_Click);
            // 
            // chbVisible
            // 
            resources.ApplyResources(this.chbVisible, "chbVisible");
            this.chbVisible.Name = "chbVisible";
            this.chbVisible.ThreeState = true;
            this.chbVisible.UseVisualStyleBackColor = true;
            // 
            // gbText
            // 
            resources.ApplyResources(this.gbText, "gbText");
            this.gbText.Controls.Add(this.labelTextStyle);
            this.gbText.Controls.Add(this.cbTextStyle);
            this.gbText.Controls.Add(this.labelSize);
            this.gbText.Controls.Add(this.tbSize);
            this.gbText.Controls.Add(this.labelWidthFactor);
            this.gbText.Controls.Add(this.tbWidthFactor);
            this.gbText.Controls.Add(this.labelOblique);
            this.gbText.Controls.Add(this.tbOblique);
            this.gbText.Controls.Add(this.labelThickness);
            this.gbText.Controls.Add(this.tbThickness);
            this.gbText.Controls.Add(this.labelHorizontalMode);
            this.gbText.Controls.Add(this.cbHorizontalMode);
            this.gbText.Controls.Add(this.labelVerticalMode);
            this.gbText.Controls.Add(this.cbVerticalMode);
            this.gbText.Controls.Add(this.labelJustify);
            this.gbText.Controls.Add(this.cbJustify);
            this.gbText.Controls.Add(this.chbMirrorX);
            this.gbText.Controls.Add(this.chbMirrorY);
            this.gbText.Name = "gbText";
            this.gbText.TabStop = false;
            // 
            // labelTextStyle
            // 
            resources.ApplyResources(this.labelTextStyle, "labelTextStyle");
            this.labelTextStyle.Name = "labelTextStyle";
            // 
            // cbTextStyle
            // 
            resources.ApplyResources(this.cbTextStyle, "cbTextStyle");
            this.cbTextStyle.FormattingEnabled = true;
            this.cbTextStyle.Name = "cbTextStyle";
            // 
            // labelSize
            // 
            resources.ApplyResources(this.labelSize, "labelSize");
            this.labelSize.Name = "labelSize";
            // 
            // tbSize
            // 
            resources.ApplyResources(this.tbSize, "tbSize");
            this.tbSize.Name = "tbSize";
            // 
            // labelWidthFactor
            // 
            resources.ApplyResources(this.labelWidthFactor, "labelWidthFactor");
            this.labelWidthFactor.Name = "labelWidthFactor";
            // 
            // tbWidthFactor
            // 
            resources.ApplyResources(this.tbWidthFactor, "tbWidthFactor");
            this.tbWidthFactor.Name = "tbWidthFactor";
            // 
            // labelOblique
            // 
            resources.ApplyResources(this.labelOblique, "labelOblique");
            this.labelOblique.Name = "labelOblique";
            // 
            // tbOblique
            // 
            resources.ApplyResources(this.tbOblique, "tbOblique");
            this.tbOblique.Name = "tbOblique";
            // 
            // labelThickness
            // 
            resources.ApplyResources(this.labelThickness, "labelThickness");
            this.labelThickness.Name = "labelThickness";
            // 
            // tbThickness
            // 
            resources.ApplyResources(this.tbThickness, "tbThickness");
            this.tbThickness.Name = "tbThickness";
            // 
            // labelHorizontalMode
            // 
            resources.ApplyResources(this.labelHorizontalMode, "labelHorizontalMode");
            this.labelHorizontalMode.Name = "labelHorizontalMode";
            // 
            // cbHorizontalMode
            // 
            resources.ApplyResources(this.cbHorizontalMode, "cbHorizontalMode");
            this.cbHorizontalMode.FormattingEnabled = true;
            this.cbHorizontalMode.Name = "cbHorizontalMode";
            // 
            // labelVerticalMode
            // 
            resources.ApplyResources(this.labelVerticalMode, "labelVerticalMode");
            this.labelVerticalMode.Name = "labelVerticalMode";
            // 
            // cbVerticalMode
            // 
            resources.ApplyResources(this.cbVerticalMode, "cbVerticalMode");
            this.cbVerticalMode.FormattingEnabled = true;
            this.cbVerticalMode.Name = "cbVerticalMode";
            // 
            // labelJustify
            // 
            resources.ApplyResources(this.labelJustify, "labelJustify");
            this.labelJustify.Name = "labelJustify";
            // 
            // cbJustify
            // 
            resources.ApplyResources(this.cbJustify, "cbJustify");
            this.cbJustify.FormattingEnabled = true;
            this.cbJustify.Name = "cbJustify";
            // 
            // chbMirrorX
            // 
            resources.ApplyResources(this.chbMirrorX, "chbMirrorX");
            this.chbMirrorX.Name = "chbMirrorX";
            this.chbMirrorX.ThreeState = true;
            this.chbMirrorX.UseVisualStyleBackColor = true;
            // 
            // chbMirrorY
            // 
            resources.ApplyResources(this.chbMirrorY, "chbMirrorY");
            this.chbMirrorY.Name = "chbMirrorY";
            this.chbMirrorY.ThreeState = true;
            this.chbMirrorY.UseVisualStyleBackColor = true;
            // 
            // labelAttributes
            // 
            resources.ApplyResources(this.labelAttributes, "labelAttributes");
            this.labelAttributes.Name = "labelAttributes";
            // 
            // dgvAttributes
            // 
            resources.ApplyResources(this.dgvAttributes, "dgvAttributes");
            this.dgvAttributes.AllowUserToAddRows = false;
            this.dgvAttributes.AllowUserToDeleteRows = false;
            this.dgvAttributes.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] { this.colCheck });
            this.dgvAttributes.Name = "dgvAttributes";
            this.dgvAttributes.RowHeadersVisible = false;
            this.dgvAttributes.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvAttributes_CellValueChanged);
            // 
            // colCheck
            // 
            resources.ApplyResources(this.colCheck, "colCheck");
            this.colCheck.Name = "colCheck";
            // 
            // chbByDefinition
            // 
            resources.ApplyResources(this.chbByDefinition, "chbByDefinition");
            this.chbByDefinition.Name = "chbByDefinition";
            this.chbByDefinition.UseVisualStyleBackColor = true;
            // 
            // butOk
            // 
            resources.ApplyResources(this.butOk, "butOk");
            this.butOk.Image = global::lantara.datamngr.Properties.Resources.imageOk;
            this.butOk.Name = "butOk";
            this.butOk.UseVisualStyleBackColor = true;
            this.butOk.Click += new System.EventHandler(this.butOk_Click);
            // 
            // butCancel
            // 
            resources.ApplyResources(this.butCancel, "butCancel");
            this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.butCancel.Image = global::lantara.datamngr.Properties.Resources.imageCancel;
            this.butCancel.Name = "butCancel";
            this.butCancel.UseVisualStyleBackColor = true;
            // 
            // BlockPropertiesForm
            // 
            this.AcceptButton = this.butOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.Controls.Add(this.chbBlock);
            this.Controls.Add(this.labelBlockName);
            this.Controls.Add(this.tbBlockName);
            this.Controls.Add(this.gbBlock);
            this.Controls.Add(this.gbText);
            this.Controls.Add(this.labelAttributes);
            this.Controls.Add(this.dgvAttributes);
            this.Controls.Add(this.chbByDefinition);
            this.Controls.Add(this.butOk);
            this.Controls.Add(this.butCancel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BlockPropertiesForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.gbBlock.ResumeLayout(false);
            this.gbBlock.PerformLayout();
            this.gbText.ResumeLayout(false);
            this.gbText.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvAttributes)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
