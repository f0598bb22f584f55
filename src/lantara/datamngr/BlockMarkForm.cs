/*
 * Collects how marks are drawn around the chosen blocks: the layers of every row's file fill the
 * layer list, and read-only properties turn control state into values the caller reads after the
 * dialog closes with OK. Colour comes from two places: a colour picked in the dialog is stored in
 * trueColor, any later change of the index spinner clears it, and Color prefers trueColor over the
 * index. OK saves the window status under the same key the constructor restores it from.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Teigha.Colors;
using lantara.datamngr.Autocad;

namespace lantara.datamngr {
    /// <summary>
    /// Asks how the marks around the chosen blocks are drawn: shape, size, thickness, layer and
    /// colour. The colour is an index (0 ByBlock, 256 ByLayer) unless a true colour was picked;
    /// changing the index drops the picked true colour again.
    /// </summary>
    public class BlockMarkForm : Form {
        private System.ComponentModel.IContainer components;
        private CheckBox chbKeepOldMarks;
        private Label labelShape;
        private RadioButton rbRectangle;
        private RadioButton rbCircle;
        private CheckBox chbAroundInsertPoint;
        private Label labelDimension;
        private TextBox tbDimension;
        private Label labelThickness;
        private TextBox tbThickness;
        private Label labelLayer;
        private ComboBox cbLayer;
        private Label labelColorIndex;
        private NumericUpDown nudColorIndex;
        private Label labelColorHint;
        private Button butColor;
        private Button butOk;
        private Button butCancel;
        /// <summary>
        /// Colour picked in the colour dialog; null while the index spinner decides the colour.
        /// </summary>
        private Color trueColor = null;
        /// <summary>
        /// Designer caption of butColor, kept so it can be put back when the picked colour is
        /// dropped.
        /// </summary>
        private string sColorText;

        public BlockMarkForm(CDmRowsObject pRows) {
            InitializeComponent();
            Option.RestoreWindowStatus(this, "BlockMarkForm");
            // Read before any handler can change the caption, so it holds the designer text.
            sColorText = butColor.Text;
            // If reading layers fails, the form still opens; because items are added only after
            // the loop, a failure while gathering leaves the list empty.
            try {
                List<string> listLayers = new List<string>();
                foreach (CDmRowObjectMulti rowMulti in pRows.Rows) {
                    foreach (string sLayer in acadUtil.GetLayers(rowMulti.File)) {
                        if (!su.ContainsList(listLayers, sLayer))
                            listLayers.Add(sLayer);
                    }
                }
                cbLayer.Items.AddRange(listLayers.ToArray());
                // Layer "0" is preselected when any file has it, otherwise the first listed layer;
                // with no layers nothing is selected and Layer returns an empty string.
                if (listLayers.Contains("0"))
                    cbLayer.SelectedItem = "0";
                else if (listLayers.Count > 0)
                    cbLayer.SelectedIndex = 0;
            } catch (Exception ex) {
                gc.DebugError(ex, "BlockMarkForm");
            }
        }

        public bool KeepOldMarks { get { return chbKeepOldMarks.Checked; } }
        public double Dimension { get { return su.String2Double(tbDimension.Text); } }
        public bool AroundInsertPoint { get { return chbAroundInsertPoint.Checked; } }
        /// <summary>
        /// 0 means rectangle, which the designer checks by default, and 1 means circle.
        /// </summary>
        public int EntityType { get { return rbCircle.Checked ? 1 : 0; } }
        public double Thickness { get { return su.String2Double(tbThickness.Text); } }
        public string Layer { get { return cbLayer.Text; } }
        public int ColorIndex { get { return (int)nudColorIndex.Value; } }
        public Color Color {
            get {
                if (trueColor != null) return trueColor;
                // The spinner's maximum is 256, so the cast cannot overflow; for example 7 gives
                // ACI colour 7, 0 gives ByBlock and 256 gives ByLayer.
                short iIndex = (short)ColorIndex;
                if (iIndex == 0) return Color.FromColorIndex(ColorMethod.ByBlock, iIndex);
                if (iIndex == 256) return Color.FromColorIndex(ColorMethod.ByLayer, iIndex);
                return Color.FromColorIndex(ColorMethod.ByAci, iIndex);
            }
        }

        /// <summary>
        /// Fires on any change of the spinner value, so touching the index after picking a colour
        /// discards the picked colour.
        /// </summary>
        private void nudColorIndex_ValueChanged(object sender, EventArgs e) {
            trueColor = null;
            butColor.Text = sColorText;
        }

        private void butColor_Click(object sender, EventArgs e) {
            using (ColorDialog dlg = new ColorDialog()) {
                // Cancelling the dialog keeps the previous choice, whether an index or a picked
                // colour.
                if (dlg.ShowDialog(this) != DialogResult.OK) return;
                trueColor = Color.FromColor(dlg.Color);
                butColor.Text = PropEnt.ColorToString(trueColor);
            }
        }

        /// <summary>
        /// Window status is saved only on OK; Cancel closes through CancelButton without saving it.
        /// </summary>
        private void butOk_Click(object sender, EventArgs e) {
            Option.SaveWindowStatus(this, "BlockMarkForm");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BlockMarkForm));
            this.chbKeepOldMarks = new System.Windows.Forms.CheckBox();
            this.labelShape = new System.Windows.Forms.Label();
            this.rbRectangle = new System.Windows.Forms.RadioButton();
            this.rbCircle = new System.Windows.Forms.RadioButton();
            this.chbAroundInsertPoint = new System.Windows.Forms.CheckBox();
            this.labelDimension = new System.Windows.Forms.Label();
            this.tbDimension = new System.Windows.Forms.TextBox();
            this.labelThickness = new System.Windows.Forms.Label();
            this.tbThickness = new System.Windows.Forms.TextBox();
            this.labelLayer = new System.Windows.Forms.Label();
            this.cbLayer = new System.Windows.Forms.ComboBox();
            this.labelColorIndex = new System.Windows.Forms.Label();
            this.nudColorIndex = new System.Windows.Forms.NumericUpDown();
            this.labelColorHint = new System.Windows.Forms.Label();
            this.butColor = new System.Windows.Forms.Button();
            this.butOk = new System.Windows.Forms.Button();
            this.butCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudColorIndex)).BeginInit();
            this.SuspendLayout();
            // 
            // chbKeepOldMarks
            // 
            resources.ApplyResources(this.chbKeepOldMarks, "chbKeepOldMarks");
            this.chbKeepOldMarks.Name = "chbKeepOldMarks";
            this.chbKeepOldMarks.UseVisualStyleBackColor = true;
            // 
            // labelShape
            // 
            resources.ApplyResources(this.labelShape, "labelShape");
            this.labelShape.Name = "labelShape";
            // 
            // rbRectangle
            // 
            resources.ApplyResources(this.rbRectangle, "rbRectangle");
            this.rbRectangle.Checked = true;
            this.rbRectangle.Name = "rbRectangle";
            this.rbRectangle.TabStop = true;
            this.rbRectangle.UseVisualStyleBackColor = true;
            // 
            // rbCircle
            // 
            resources.ApplyResources(this.rbCircle, "rbCircle");
            this.rbCircle.Name = "rbCircle";
            this.rbCircle.UseVisualStyleBackColor = true;
            // 
            // chbAroundInsertPoint
            // 
            resources.ApplyResources(this.chbAroundInsertPoint, "chbAroundInsertPoint");
            this.chbAroundInsertPoint.Name = "chbAroundInsertPoint";
            this.chbAroundInsertPoint.UseVisualStyleBackColor = true;
            // 
            // labelDimension
            // 
            resources.ApplyResources(this.labelDimension, "labelDimension");
            this.labelDimension.Name = "labelDimension";
            // 
            // tbDimension
            // 
            resources.ApplyResources(this.tbDimension, "tbDimension");
            this.tbDimension.Name = "tbDimension";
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
            // labelLayer
            // 
            resources.ApplyResources(this.labelLayer, "labelLayer");
            this.labelLayer.Name = "labelLayer";
            // 
            // cbLayer
            // 
            resources.ApplyResources(this.cbLayer, "cbLayer");
            this.cbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbLayer.FormattingEnabled = true;
            this.cbLayer.Name = "cbLayer";
            // 
            // labelColorIndex
            // 
            resources.ApplyResources(this.labelColorIndex, "labelColorIndex");
            this.labelColorIndex.Name = "labelColorIndex";
            // 
            // nudColorIndex
            // 
            resources.ApplyResources(this.nudColorIndex, "nudColorIndex");
            this.nudColorIndex.Maximum = new decimal(new int[] { 256, 0, 0, 0 });
            this.nudColorIndex.Name = "nudColorIndex";
            this.nudColorIndex.Value = new decimal(new int[] { 1, 0, 0, 0 });
            this.nudColorIndex.ValueChanged += new System.EventHandler(this.nudColorIndex_ValueChanged);
            // 
            // labelColorHint
            // 
            resources.ApplyResources(this.labelColorHint, "labelColorHint");
            this.labelColorHint.Name = "labelColorHint";
            // 
            // butColor
            // 
            resources.ApplyResources(this.butColor, "butColor");
            this.butColor.Name = "butColor";
            this.butColor.UseVisualStyleBackColor = true;
            this.butColor.Click += new System.EventHandler(this.butColor_Click);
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
            // BlockMarkForm
            // 
            this.AcceptButton = this.butOk;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.butCancel;
            this.Controls.Add(this.chbKeepOldMarks);
            this.Controls.Add(this.labelShape);
            this.Controls.Add(this.rbRectangle);
            this.Controls.Add(this.rbCircle);
            this.Controls.Add(this.chbAroundInsertPoint);
            this.Controls.Add(this.labelDimension);
            this.Controls.Add(this.tbDimension);
            this.Controls.Add(this.labelThickness);
            this.Controls.Add(this.tbThickness);
            this.Controls.Add(this.labelLayer);
            this.Controls.Add(this.cbLayer);
            this.Controls.Add(this.labelColorIndex);
            this.Controls.Add(this.nudColorIndex);
            this.Controls.Add(this.butColor);
            this.Controls.Add(this.labelColorHint);
            this.Controls.Add(this.butOk);
            this.Controls.Add(this.butCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BlockMarkForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.nudColorIndex)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
