/*
 * Gathers block and attribute properties as strings, either from the BlockPropertiesForm controls
 * or from one row of its attribute grid, and later turns them back into typed values. A property
 * counts as supplied only when its string passes IsEmpty, which rejects null, blank text and
 * values dm.IsValueVar accepts. The Is* properties report which values were supplied, and the
 * typed getters parse the strings on demand. The static helpers work the other way: they merge
 * CBlock and CAttrib values into string dictionaries, where a key that holds different values
 * across the list collapses to dm.VAL_VARIOUS.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Colors;

namespace lantara.datamngr.Autocad {
    public class PropEnt {

        /// <summary>
        /// Only the grid-row constructor assigns this field, so instances built from the form
        /// controls keep this default.
        /// </summary>
        private string sTextString = dm.VAL_VARIOUS;
        /// <summary>
        /// Kept as text and parsed by ColorIndex through AsInt.
        /// </summary>
        private string sColorIndex;
        private Color acadColor;
        private string sLayer;
        private string sTextStyle;
        private string sThm;
        private string sTvm;
        private string sJustify;
        private string sMirroredX;
        private string sMirroredY;
        private string sVisible;
        private string sOblique;
        private string sRotation;
        private string sThickness;
        private string sWidthFactor;
        private string sTextHeight;

        /// <summary>
        /// The point (0,0,-1) means no location was entered, and IsPointLocation tests for exactly
        /// this value. A real point at (0,0,-1) therefore reads as unset.
        /// </summary>
        private Point3d pointLocation = new Point3d(0, 0, -1);
        /// <summary>
        /// An all-zero scale means no scale was entered, and IsScale tests for it.
        /// </summary>
        private Scale3d scale = new Scale3d(0, 0, 0);

        private bool bModifyBlock = false;
        private bool bModifyAttribute = false;
        private bool bModifyByDef = false;
        private List<String> aAttributes;

        /// <summary>
        /// The flag is inverted: passing false makes ModifyByDef true. The other two constructors
        /// leave ModifyByDef false.
        /// </summary>
        public PropEnt(BlockPropertiesForm dlgProp, bool bNoModifyByDef) {
            Init(dlgProp);
            bModifyByDef = !bNoModifyByDef;
        }

        /// <summary>
        /// Builds the properties for one attribute row, reading each cell by column name.
        /// Attributes holds only that row's tag. ModifyAttribute is set and ModifyBlock is cleared.
        /// Location and scale keep their sentinels, so IsPointLocation and IsScale stay false.
        /// </summary>
        public PropEnt(BlockPropertiesForm dlgProp, DataGridViewRow dr) {
            aAttributes = new List<String>();
            aAttributes.Add(dlgProp.GetValue(dr, "tag"));
            sTextString = dlgProp.GetValue(dr, "textstring");
            sVisible = dlgProp.GetValue(dr, "visible");
            // When the row gives no color, the index string becomes dm.VAL_VARIOUS rather than the
            // 0 that ColorToIndex would return for null.
            acadColor = dlgProp.GetColor(dr);
            if (acadColor == null) sColorIndex = dm.VAL_VARIOUS;
            else sColorIndex = ColorToIndex(acadColor).ToString();
            sLayer = dlgProp.GetValue(dr, "layer");
            sTextStyle = dlgProp.GetValue(dr, "textstyle");
            sTextHeight = dlgProp.GetValue(dr, "height");
            sThm = dlgProp.GetValue(dr, "horizontalmode");
            sTvm = dlgProp.GetValue(dr, "verticalmode");
            sJustify = dlgProp.GetValue(dr, "justify");
            sMirroredX = dlgProp.GetValue(dr, "ismirroredx");
            sMirroredY = dlgProp.GetValue(dr, "ismirroredy");
            sOblique = dlgProp.GetValue(dr, "oblique");
            sRotation = dlgProp.GetValue(dr, "rotation");
            sThickness = dlgProp.GetValue(dr, "thickness");
            sWidthFactor = dlgProp.GetValue(dr, "widthfactor");
            bModifyAttribute = true;
            bModifyBlock = false;
        }

        public PropEnt(BlockPropertiesForm dlgProp) {
            Init(dlgProp);
        }

        /// <summary>
        /// Copies each value only when its control is not empty, so unset fields stay null and the
        /// matching Is* property returns false.
        /// </summary>
        private void Init(BlockPropertiesForm dlgProp) {
            // Only X and Y are tested; the Z text is appended as it is and AsPoint splits the
            // joined text back into three parts.
            if (!IsEmpty(dlgProp.tbLocationX) && !IsEmpty(dlgProp.tbLocationY))
                pointLocation = AsPoint(dlgProp.tbLocationX.Text + "," + dlgProp.tbLocationY.Text + "," + dlgProp.tbLocationZ.Text);
            // The scale text is used only when su.String2Array gives at least three
            // comma-separated parts.
            if (!IsEmptyList(dlgProp.tbScale.Text, 3))
                scale = AsScale(dlgProp.tbScale.Text);
            if (!IsEmpty(dlgProp.cbLayer))
                sLayer = AsString(dlgProp.cbLayer);
            // Emptiness is judged by the button's Text, but the color itself comes from its Tag.
            // If the Tag is not a Color, acadColor becomes null and the index becomes "0".
            if (!IsEmpty(dlgProp.butColor)) {
                acadColor = dlgProp.butColor.Tag as Color;
                sColorIndex = ColorToIndex(acadColor).ToString();
            }
            if (!IsEmpty(dlgProp.cbTextStyle))
                sTextStyle = AsString(dlgProp.cbTextStyle);
            if (!IsEmpty(dlgProp.cbHorizontalMode))
                sThm = AsString(dlgProp.cbHorizontalMode);
            if (!IsEmpty(dlgProp.cbVerticalMode))
                sTvm = AsString(dlgProp.cbVerticalMode);
            if (!IsEmpty(dlgProp.cbJustify))
                sJustify = AsString(dlgProp.cbJustify);
            // The checkbox overload of IsEmpty applies here, so only the Indeterminate state
            // counts as empty.
            if (!IsEmpty(dlgProp.chbMirrorX))
                sMirroredX = AsCheckString(dlgProp.chbMirrorX);
            if (!IsEmpty(dlgProp.chbMirrorY))
                sMirroredY = AsCheckString(dlgProp.chbMirrorY);
            if (!IsEmpty(dlgProp.chbVisible))
                sVisible = AsCheckString(dlgProp.chbVisible);
            if (!IsEmpty(dlgProp.tbOblique))
                sOblique = AsString(dlgProp.tbOblique);
            if (!IsEmpty(dlgProp.tbRotation))
                sRotation = AsString(dlgProp.tbRotation);
            if (!IsEmpty(dlgProp.tbThickness))
                sThickness = AsString(dlgProp.tbThickness);
            if (!IsEmpty(dlgProp.tbWidthFactor))
                sWidthFactor = AsString(dlgProp.tbWidthFactor);
            if (!IsEmpty(dlgProp.tbSize))
                sTextHeight = AsString(dlgProp.tbSize);
            // CheckedAttributes must not be null. ModifyAttribute is true as soon as it holds one
            // entry.
            aAttributes = dlgProp.CheckedAttributes;
            bModifyAttribute = aAttributes.Count > 0;
            bModifyBlock = dlgProp.IsCheckedBlock;
        }
        /// <summary>
        /// Expects "x,y,z" text and converts each of the three parts with su.String2Double.
        /// </summary>
        public static Point3d AsPoint(string sText) {
            string[] t = su.String2Array(sText, ",", 3);
            return new Point3d(su.String2Double(t[0]), su.String2Double(t[1]), su.String2Double(t[2]));
        }

        public static Scale3d AsScale(string sText) {
            string[] t = su.String2Array(sText, ",", 3);
            return new Scale3d(su.String2Double(t[0]), su.String2Double(t[1]), su.String2Double(t[2]));
        }

        public static double AsDouble(string c) {
            return su.String2Double(c);
        }

        public static int AsInt(string c) {
            return su.String2Int(c);
        }

        public static bool AsBool(string c) {
            return su.String2Bool(c);
        }

        /// <summary>
        /// The hash code of an enum value is its underlying number, so Unchecked gives "0" and
        /// Checked gives "1". This matches the format of AsString(bool).
        /// </summary>
        public static string AsCheckString(CheckBox c) {
            return c.CheckState.GetHashCode().ToString();
        }

        public static string AsString(Control c) {
            return c.Text;
        }

        /// <summary>
        /// Writes booleans as "1" or "0", the same form AsCheckString produces for a checkbox.
        /// </summary>
        public static string AsString(bool b) {
            if (!b) return "0";
            return "1";
        }

        /// <summary>
        /// Returns true when the comma-split text has fewer than iLength parts. For example, "1,1"
        /// with iLength 3 counts as empty.
        /// </summary>
        public static bool IsEmptyList(string s, int iLength) {
            return (su.String2Array(s, ",", 1).Length < iLength);
        }

        /// <summary>
        /// Treats null, empty and whitespace-only text as empty, as well as any value dm.IsValueVar
        /// accepts.
        /// </summary>
        public static bool IsEmpty(string s) {
            return (string.IsNullOrEmpty(s) || s.Trim().Length == 0 || dm.IsValueVar(s));
        }

        /// <summary>
        /// A CheckBox argument binds to this overload instead of the Control one, so a checkbox is
        /// empty only in the Indeterminate state, whatever its Text.
        /// </summary>
        public static bool IsEmpty(CheckBox c) {
            return (c.CheckState == CheckState.Indeterminate);
        }

        /// <summary>
        /// Other controls are judged by their Text, using the string rules above.
        /// </summary>
        public static bool IsEmpty(Control c) {
            return IsEmpty(AsString(c));
        }

        public bool IsThickness {
            get {
                return (!IsEmpty(this.sThickness));
            }
        }
        public bool IsTextHeight {
            get {
                return (!IsEmpty(this.sTextHeight));
            }
        }
        public bool IsRotation {
            get {
                return (!IsEmpty(this.sRotation));
            }
        }
        public bool IsOblique {
            get {
                return (!IsEmpty(this.sOblique));
            }
        }
        public bool IsWidthFactor {
            get {
                return (!IsEmpty(this.sWidthFactor));
            }
        }
        /// <summary>
        /// Any nonzero component counts as an entered scale.
        /// </summary>
        public bool IsScale {
            get {
                if (this.scale.X != 0 || this.scale.Y != 0 || this.scale.Z != 0)
                    return true;
                return false;
            }
        }
        /// <summary>
        /// Any component that differs from the (0,0,-1) sentinel counts as an entered location.
        /// </summary>
        public bool IsPointLocation {
            get {
                if (this.pointLocation.X != 0 || this.pointLocation.Y != 0 || this.pointLocation.Z != -1)
                    return true;
                return false;
            }
        }
        public bool IsLayer {
            get {
                return (!IsEmpty(this.sLayer));
            }
        }
        public bool IsVisible {
            get {
                return (!IsEmpty(this.sVisible));
            }
        }
        public bool IsTextStyle {
            get {
                return (!IsEmpty(this.sTextStyle));
            }
        }
        public bool IsJustify {
            get {
                return (!IsEmpty(this.sJustify));
            }
        }
        public bool IsColor {
            get {
                return (!IsEmpty(this.sColorIndex));
            }
        }
        public bool IsHorizontalMode {
            get {
                return (!IsEmpty(this.sThm));
            }
        }
        public bool IsVerticalMode {
            get {
                return (!IsEmpty(this.sTvm));
            }
        }
        public bool IsMirrorX {
            get {
                return (!IsEmpty(this.sMirroredX));
            }
        }
        public bool IsMirrorY {
            get {
                return (!IsEmpty(this.sMirroredY));
            }
        }
        /// <summary>
        /// Uses the two dm checks instead of IsEmpty.
        /// </summary>
        public bool IsTextString {
            get {
                if (dm.IsValueVar(this.sTextString) || dm.IsNonAttributeValue(this.sTextString))
                    return false;
                return true;
            }
        }

        public string TextString {
            get {
                return this.sTextString;
            }
        }

        public string Layer {
            get {
                return this.sLayer;
            }
        }

        public int ColorIndex {
            get {
                return AsInt(this.sColorIndex);
            }
        }

        public Color Color {
            get {
                return this.acadColor;
            }
        }

        public string TextStyle {
            get {
                return this.sTextStyle;
            }
        }

        /// <summary>
        /// Parses the stored name without regard to case. Enum.Parse throws on null or on an
        /// unknown name, so check IsJustify before reading this.
        /// </summary>
        public AttachmentPoint Justify {
            get {
                return (AttachmentPoint)Enum.Parse(typeof(AttachmentPoint), this.sJustify, true);
            }
        }

        public TextHorizontalMode HorizontalMode {
            get {
                return (TextHorizontalMode)Enum.Parse(typeof(TextHorizontalMode), this.sThm, true);
            }
        }

        public TextVerticalMode VerticalMode {
            get {
                return (TextVerticalMode)Enum.Parse(typeof(TextVerticalMode), this.sTvm, true);
            }
        }

        public bool MiroredInX {
            get {
                return AsBool(this.sMirroredX);
            }
        }

        public bool MiroredInY {
            get {
                return AsBool(this.sMirroredY);
            }
        }

        public bool Visible {
            get {
                return AsBool(this.sVisible);
            }
        }

        public double Thickness {
            get {
                return AsDouble(this.sThickness);
            }
        }

        public double TextHeight {
            get {
                return AsDouble(this.sTextHeight);
            }
        }

        /// <summary>
        /// Rotation is converted with dm.AsRadians, while Oblique and the other doubles are
        /// returned exactly as parsed.
        /// </summary>
        public double Rotation {
            get {
                return dm.AsRadians(AsDouble(this.sRotation));
            }
        }

        public double Oblique {
            get {
                return AsDouble(this.sOblique);
            }
        }

        public double WidthFactor {
            get {
                return AsDouble(this.sWidthFactor);
            }
        }

        public Scale3d Scale {
            get {
                return scale;
            }
        }
        public Point3d PointLocation {
            get {
                return pointLocation;
            }
        }

        public bool ModifyBlock {
            get {
                return bModifyBlock;
            }
        }

        public bool ModifyAttribute {
            get {
                return bModifyAttribute;
            }
        }

        public bool ModifyByDef {
            get {
                return bModifyByDef;
            }
        }

        public List<String> Attributes {
            get {
                return aAttributes;
            }
        }

        /// <summary>
        /// Looks the tag up in Attributes with su.ContainsList.
        /// </summary>
        public bool ExistsAttribute(string sTag) {
            return su.ContainsList(Attributes, sTag);
        }

        /// <summary>
        /// Prefers c and falls back to cIndex when c is empty. Text that splits into three parts is
        /// read as R,G,B. Otherwise cIndex is read as an index: 0 gives ByBlock, 256 gives ByLayer,
        /// and any other value gives that ACI number cast to short. For example, c "255,0,0" gives
        /// red, while c "" with cIndex "256" gives ByLayer.
        /// </summary>
        public static Color StringToColor(string cIndex, string c) {
            try {
                if (String.IsNullOrEmpty(c))
                    c = cIndex;
                string[] t = su.String2Array(c, ",", 1);
                if (t.Length != 3) {
                    int ic = su.String2Int(cIndex);
                    if (ic == 0)
                        return Color.FromColorIndex(ColorMethod.ByBlock, 0);
                    if (ic == 256)
                        return Color.FromColorIndex(ColorMethod.ByLayer, 256);
                    return Color.FromColorIndex(ColorMethod.ByAci, (short)ic);
                }
                return Color.FromColor(System.Drawing.Color.FromArgb(su.String2Int(t[0]), su.String2Int(t[1]), su.String2Int(t[2])));
            }
            catch (Exception ex) {
                gc.DebugMsg("StringToColor " + ex.Message);
            }
            // Reached only after an exception has been logged; the result is then white.
            return Color.FromRgb(255, 255, 255);
        }

        /// <summary>
        /// A null color maps to 0.
        /// </summary>
        public static Int32 ColorToIndex(Color c) {
            if (c == null) return 0;
            return c.ColorIndex;
        }

        /// <summary>
        /// Writes ByBlock, ByLayer and ACI colors in the range 0–256 as their index, and any other
        /// color as "R,G,B" (for example "255,128,0"). StringToColor can read either form. A null
        /// color gives an empty string.
        /// </summary>
        public static string ColorToString(Color c) {
            if (c == null) return "";
            if (c.IsByBlock || c.IsByLayer || (c.IsByAci && c.ColorIndex <= 256 && c.ColorIndex >= 0))
                return c.ColorIndex.ToString();
            return c.Red.ToString() + "," + c.Green.ToString() + "," + c.Blue.ToString();
        }

        /// <summary>
        /// Writes "x,y,z", the form AsScale reads back.
        /// </summary>
        public static string ScaleToString(Scale3d scale) {
            return scale.X.ToString() + "," + scale.Y.ToString() + "," + scale.Z.ToString();
        }

        /// <summary>
        /// Merges one value into the summary. The first value for a key is stored, an equal value
        /// leaves it unchanged, and a different value replaces it with dm.VAL_VARIOUS. For example,
        /// layers "A" then "A" give "A", while "A" then "B" give VAL_VARIOUS. Any exception is
        /// discarded.
        /// </summary>
        private static void AddString(ref Dictionary<string, string> dic, string sKey, string sValue) {
            try {
                if (!dic.ContainsKey(sKey))
                    dic.Add(sKey, sValue);
                else if (!string.Equals(dic[sKey], sValue))
                    dic[sKey] = dm.VAL_VARIOUS;
            }
            catch { }
        }

        /// <summary>
        /// Adds one block's properties under fixed keys, so calling it for each block in a list
        /// leaves only the values they all share.
        /// </summary>
        private static void Add(ref Dictionary<string, string> dic, CBlock b) {
            try {
                AddString(ref dic, "blockname", b.blockName);
                AddString(ref dic, "colorindex", b.colorIndex.ToString());
                AddString(ref dic, "color", ColorToString(b.color));
                AddString(ref dic, "layer", b.layer);
                AddString(ref dic, "layout", b.layout);
                AddString(ref dic, "pointx", b.pointOrigin.X.ToString());
                AddString(ref dic, "pointy", b.pointOrigin.Y.ToString());
                AddString(ref dic, "pointz", b.pointOrigin.Z.ToString());
                AddString(ref dic, "rotation", b.Rotation.ToString());
                AddString(ref dic, "scale", ScaleToString(b.scale));
                AddString(ref dic, "visible", AsString(b.visible));
            }
            catch (Exception ex) {
                gc.DebugError(ex, "Add CBlock");
            }
        }

        /// <summary>
        /// A null attribute is ignored, and a null dictionary is logged and skipped.
        /// </summary>
        private static void Add(ref Dictionary<string, string> dic, CAttrib a) {
            if (a == null) return;
            if (dic == null) {
                gc.DebugMsg("dic == null  a.tag=" + a.tag);
                return;
            }
            try {
                AddString(ref dic, "colorindex", a.colorIndex.ToString());
                AddString(ref dic, "color", ColorToString(a.color));
                AddString(ref dic, "layer", a.layer);
                AddString(ref dic, "expres", a.expres);
                AddString(ref dic, "height", a.height.ToString());
                AddString(ref dic, "horizontalmode", a.horizontalMode.ToString());
                AddString(ref dic, "ismirroredx", AsString(a.isMirroredX));
                AddString(ref dic, "ismirroredy", AsString(a.isMirroredY));
                AddString(ref dic, "readonly", AsString(a.isReadOnly));
                AddString(ref dic, "justify", a.justify.ToString());
                AddString(ref dic, "layout", a.layout);
                AddString(ref dic, "mask", a.mask);
                AddString(ref dic, "oblique", a.oblique.ToString());
                AddString(ref dic, "prompt", a.prompt);
                AddString(ref dic, "rotation", a.Rotation.ToString());
                AddString(ref dic, "tag", a.tag);
                AddString(ref dic, "textstring", a.textString);
                AddString(ref dic, "textstyle", a.textStyle);
                AddString(ref dic, "thickness", a.thickness.ToString());
                AddString(ref dic, "verticalmode", a.verticalMode.ToString());
                AddString(ref dic, "visible", AsString(a.visible));
                AddString(ref dic, "widthfactor", a.widthFactor.ToString());
            }
            catch (Exception ex) {
                gc.DebugError(ex, "Add CAttrib");
            }
        }

        /// <summary>
        /// Groups attributes by tag without regard to case, then merges every attribute with that
        /// tag, across all blocks, into one inner dictionary. For example, two blocks whose "NAME"
        /// attributes read "A" and "B" give dic["NAME"]["textstring"] = VAL_VARIOUS. A null or
        /// empty list returns an empty dictionary. An exception is logged and the entries built so
        /// far are returned.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetAttribValues(List<CBlock> blockList) {
            Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (blockList == null || blockList.Count <= 0) return dic;
            try {
                foreach (CBlock b in blockList) {
                    foreach (CAttrib a in b.pAtribList) {
                        if (!dic.ContainsKey(a.tag))
                            dic.Add(a.tag, new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
                        Dictionary<string, string> d2 = dic[a.tag];
                        Add(ref d2, a);
                        dic[a.tag] = d2;
                    }
                }
            }
            catch (Exception ex) {
                gc.DebugError(ex, "GetAttribValues");
            }
            return dic;
        }

        /// <summary>
        /// Works like GetAttribValues but merges each attribute's definition. The inner
        /// dictionaries here use the default case-sensitive comparer, and null definitions are
        /// skipped inside Add.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> GetAttribDefValues(List<CBlock> blockList) {
            Dictionary<string, Dictionary<string, string>> dic = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            if (blockList == null || blockList.Count <= 0) return dic;
            try {
                foreach (CBlock cb in blockList) {
                    foreach (CAttrib a in cb.pAtribList) {
                        if (!dic.ContainsKey(a.tag))
                            dic.Add(a.tag, new Dictionary<string, string>());
                        Dictionary<string, string> d2 = dic[a.tag];
                        Add(ref d2, a.definition);
                        dic[a.tag] = d2;
                    }
                }
            }
            catch (Exception ex) {
                gc.DebugError(ex, "GetAttribDefValues");
            }
            return dic;
        }

        /// <summary>
        /// Merges all blocks into one flat dictionary. Errors are caught inside Add, so one failing
        /// block does not stop the others.
        /// </summary>
        public static Dictionary<string, string> GetBlockValues(List<CBlock> blockList) {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (blockList == null || blockList.Count <= 0) return dic;
            foreach (CBlock b in blockList) {
                Add(ref dic, b);
            }
            return dic;
        }
    }
}
