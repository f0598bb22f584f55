/*
 * Models one named value from a drawing. The value may come from an attribute reference, an
 * attribute definition, a dynamic block property or a caller-supplied object, and the record
 * carries the text properties inherited from CText. Each constructor either calls an Init overload
 * or copies fields directly, setting tag, raw value, trimmed text, storage type, entity kind and
 * an emptiness flag. The Formula property packs the record's identity into one Delimiter-joined
 * string, and the static Formula2* and GetFormulaSub helpers read those slots back by position.
 * Tags starting with acad.FormulaXData mark formulas that GetXData answers by reading extended
 * data from an entity found by handle.
 */
using System;

using Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;


namespace lantara.datamngr
{
	public class CAttrib : CText
	{
		/// <summary>
		/// Every constructor overwrites this default with the kind of source the value came from.
		/// </summary>
		public EntType entType = EntType.UnknownAttribute;
		public enum StorageType { None, Integer, Double, String, ObjectId };
		public StorageType type;
		public string tag;
		public string prompt;
		public string expres;
		public string prefix;
		public string suffix;
		public string valueFormated;
		/// <summary>
		/// Every constructor recomputes this. AddValue merges it, so a combined record stays empty
		/// only while every merged record is empty.
		/// </summary>
		public bool isEmpty = true;
		public CAttrib definition;
		public CField field;
		public string mask;
		public bool isReadOnly;
		public int length;


		public object[] allowedValues;
		/// <summary>
		/// Raw value as supplied. textString holds its trimmed text form, and for attribute
		/// references and definitions both hold the same string.
		/// </summary>
		public object oValue;
		public short propertyType;

		/// <summary>
		/// Name-only record with an empty string value. It is still marked non-empty, whereas Init
		/// would treat an empty string as empty.
		/// </summary>
		public CAttrib(string sName)
		{
			tag = sName;
			oValue = "";
			textString = ""; // LANG
			type = StorageType.String;
			entType = EntType.Entity;
			isEmpty = false;
		}
		/// <summary>
		/// The storage type is inferred from the value's runtime type, so an unsupported type such
		/// as decimal ends up as None.
		/// </summary>
		public CAttrib(string sName, object oVal, EntType enttyp)
		{
			StorageType stortype =  GetType(oVal);
			Init(sName, oVal, stortype, enttyp);
		}
		public CAttrib(string sName, object oVal, StorageType stortype)
		{
			Init(sName, oVal, stortype, EntType.Entity);
		}
		public CAttrib(string sName, object oVal, StorageType stortype, EntType enttyp)
		{
			Init(sName, oVal, stortype, enttyp);
		}
		/// <summary>
		/// Read-only status is looked up by tag name through dm.IsReadOnlyAcadAtt rather than taken
		/// from the value.
		/// </summary>
		public void Init(string sName, object oVal, StorageType stortype, EntType enttyp)
		{
			tag = sName;
			oValue = oVal;
			textString = su.ToString(oValue).TrimEnd();
			type = stortype;
			entType = enttyp;
			isReadOnly = dm.IsReadOnlyAcadAtt(sName);
			try
			{
				// A boxed int is tested with Equals(0). Other numbers are converted, so Int16,
				// Int64 and Single values are compared by value.
				if (oVal == null)
					isEmpty = true;
				else
					switch (0.GetType() == oVal.GetType())
					{
						case true:
							isEmpty = oVal.Equals(0);
							break;
						case false:
							isEmpty = stortype == StorageType.String && textString == "" ||
										stortype == StorageType.Double && Convert.ToDouble(oValue) == 0 ||
										stortype == StorageType.Integer && Convert.ToInt64(oValue) == 0;
							break;
					}
            }
			catch
			{
				isEmpty = true;
			}
		}

		/// <summary>
		/// Copies display and geometry data straight from the definition and uses the default text
		/// as the value. The storage type is left at its default None, and a constant definition is
		/// tagged ConstantDefinition instead of AttributeDefinition.
		/// </summary>
		public CAttrib(AttributeDefinition pDef)
		{
			tag = pDef.Tag;
			colorIndex = pDef.ColorIndex;
			color = pDef.Color;
			handle = pDef.Handle.Value;
			height = pDef.Height;
			horizontalMode = pDef.HorizontalMode;
			entType = pDef.Constant ? EntType.ConstantDefinition : EntType.AttributeDefinition;
			isMirroredX = pDef.IsMirroredInX;
			isMirroredY = pDef.IsMirroredInY;
			justify = pDef.Justify;
			layer = pDef.Layer;
			objectId = pDef.ObjectId;
			oblique = pDef.Oblique;
			pointOrigin = pDef.Position;
			prompt = pDef.Prompt;
			RotationRad = pDef.Rotation;
			textString = pDef.TextString;
			oValue = textString;
			isEmpty = string.IsNullOrEmpty(textString);
			textStyleId = pDef.TextStyleId;
			if (pDef.TextStyleId.IsValid)
				textStyle = pDef.TextStyleName;
			thickness = pDef.Thickness;
			verticalMode = pDef.VerticalMode;
			// Visible only when the entity is shown and its attribute Invisible flag is clear.
			visible = pDef.Visible && !pDef.Invisible;
			widthFactor = pDef.WidthFactor;
		}


		public CAttrib(AttributeReference pAttrib, CScanDbInfo pScanDbInfo)
		{
			Init(pAttrib, EntType.BlockAttribute, pScanDbInfo); 
		}

		public CAttrib(DynamicBlockReferenceProperty prop) 
		{
			Init(prop);
		}

		/// <summary>
		/// Value, text and type are taken from the property only while oValue is still null, which
		/// is always the case when called from the constructor. A later call keeps the existing
		/// value and refreshes only the metadata, allowed values and visibility.
		/// </summary>
		public void Init(DynamicBlockReferenceProperty prop)
		{
				tag = prop.PropertyName;
				if (oValue == null)
				{
					oValue = prop.Value;
					textString = su.ToString(oValue).TrimEnd();
					type = GetType(oValue);
				}
				entType = EntType.DynamicAttribute;
				prompt = prop.Description;
				isEmpty = string.IsNullOrEmpty(textString);
				propertyType = prop.PropertyTypeCode;
				allowedValues = prop.GetAllowedValues();
				isReadOnly = prop.ReadOnly;
				visible = prop.Show;
		}

		/// <summary>
		/// Returns "" for null and the untrimmed TextString for plain DBText. Multiline attributes
		/// return the MText Text, and other attribute references return TextString without trailing
		/// whitespace.
		/// </summary>
		public static string GetText(DBText dbText)
		{
			if (dbText == null)
				return "";
			if (!(dbText is AttributeReference))
				return dbText.TextString;

			AttributeReference pAttrib = dbText as AttributeReference;
			if (pAttrib == null)
				return dbText.TextString;

			if (pAttrib.IsMTextAttribute)
				using (MText mText = pAttrib.MTextAttribute) // uses the underlying MText object (R2005 or later)
					if (mText != null)
						return mText.Text;

			return pAttrib.TextString.TrimEnd();
		}

		/// <summary>
		/// Emptiness is judged on the raw TextString rather than on the GetText result, and
		/// read-only follows IsConstant. The scan options decide whether the field and the full
		/// text properties are read.
		/// </summary>
		public void Init(AttributeReference pAttrib, EntType source, CScanDbInfo pScanDbInfo)
		{
			tag = pAttrib.Tag;
			textString = GetText(pAttrib);

			oValue = textString;
			type = StorageType.String;
			entType = source;
			isReadOnly = pAttrib.IsConstant;
			isEmpty = string.IsNullOrEmpty(pAttrib.TextString);
			colorIndex = pAttrib.ColorIndex;
			color = pAttrib.Color;
			
			if (pAttrib.LayerId.IsValid)
				layer = pAttrib.Layer;
			visible = pAttrib.Visible && !pAttrib.Invisible;
			height = pAttrib.Height;

			try
			{
				// The field is opened in its own transaction, and only when fields are requested
				// and the owning database is still alive. Any exception is logged and swallowed,
				// leaving field null.
				if (pScanDbInfo.ReadAttFields && pAttrib.HasFields && pAttrib.Database != null && !pAttrib.Database.IsDisposed)
				{
					using (Transaction transField = pAttrib.Database.TransactionManager.StartTransaction())
					{
						using (Field pField = (Field)transField.GetObject(pAttrib.GetField(), OpenMode.ForRead, false, true))
						{
							if (pField != null)
							{
								field = new CField(pAttrib, pField);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "CAttrib read Field ");
			}


			// Style, alignment, rotation and similar properties are copied only for a
			// full-property scan; otherwise they keep their defaults.
			if (pScanDbInfo.ReadAllProperties)
			{
				textStyleId = pAttrib.TextStyleId;
				if (pAttrib.TextStyleId.IsValid)
					textStyle = pAttrib.TextStyleName;
				horizontalMode = pAttrib.HorizontalMode;
				RotationRad = pAttrib.Rotation;
				verticalMode = pAttrib.VerticalMode;
				justify = pAttrib.Justify;
				isMirroredX = pAttrib.IsMirroredInX;
				isMirroredY = pAttrib.IsMirroredInY;
				oblique = pAttrib.Oblique;
				thickness = pAttrib.Thickness;
				widthFactor = pAttrib.WidthFactor;
			}
		}

		public string Name
		{
			get { return tag; }
		}

		/// <summary>
		/// Maps storage types to SQL column type names. ObjectId is stored as Integer, and String
		/// and None both fall back to Varchar.
		/// </summary>
		public string SqlType
		{
			get
			{
				if (type == StorageType.Double)
					return "Double";
				if (type == StorageType.Integer)
					return "Integer";
				if (type == StorageType.ObjectId)
					return "Integer";
				return "Varchar";
			}
		}
		/// <summary>
		/// Inverse of SqlType for the names it accepts. Any unrecognised name, including "Varchar",
		/// gives String, so None and ObjectId are never returned.
		/// </summary>
		public StorageType TypeSql2Storage(string sType)
		{
			if (su.Equals(sType, "Double") ||
				su.Equals(sType, "Real"))
				return StorageType.Double;
			if (su.Equals(sType, "Integer") ||
				su.Equals(sType, "Long"))
				return StorageType.Integer;
			return StorageType.String;
		}

		/// <summary>
		/// Builds six Delimiter-separated slots: entity kind code, storage type code, name,
		/// property type, allowed-value count, and "F" when a field was read or a space otherwise.
		/// Example: a string attribute tagged WIDTH with no field gives "&lt;entType
		/// code&gt;¸3¸WIDTH¸0¸0¸ ", since String is the fourth StorageType member. Slots 0 to 5 are
		/// read back by Formula2EntType, Formula2Type, Formula2TagName, Formula2PropertyType,
		/// Formula2AllowedValuesCount and Formula2AttCode.
		/// </summary>
		public string Formula
		{
			get
			{
				string sCount = allowedValues == null ? "0" : allowedValues.Length.ToString();
				string sCode = field == null ? " " : "F";
				return entType.GetHashCode().ToString() + Delimiter +
						type.GetHashCode().ToString() + Delimiter +
						Name + Delimiter +
						propertyType.ToString() + Delimiter +
						sCount + Delimiter +
						sCode;
			}
		}

		/// <summary>
		/// Two records match when their names agree ignoring case under the invariant culture and
		/// their storage type and entity kind are equal. Values, prompts and fields are not
		/// compared.
		/// </summary>
		static public bool IsEqual(CAttrib par1, CAttrib par2)
		{
			return (par1.Name.Equals(par2.Name, StringComparison.InvariantCultureIgnoreCase) &&
							par1.type == par2.type && par1.entType == par2.entType);
		}
		public bool IsEqual(CAttrib par)
		{
			return IsEqual(this, par);
		}

		/// <summary>
		/// Merges another record of the same attribute. Emptiness turns false once any merged
		/// record is non-empty, and a None type takes the other record's type.
		/// </summary>
		public void AddValue(CAttrib par)
		{
			if (isEmpty)
				isEmpty = par.isEmpty;
			if (type == StorageType.None)
				type = par.type;
		}

        /// <summary>
        /// Separates formula slots. CField.GetPS also uses this character to hold escaped commas
        /// while splitting.
        /// </summary>
        public static string Delimiter
        {
            get { return "¸";  } 
        }

		/// <summary>
		/// Returns null when the input is not a formula or its tag does not start with
		/// acad.FormulaXData. Returns "" when the tag equals that prefix exactly. Otherwise returns
		/// the tag after the prefix and one more character, which names the xdata to read.
		/// </summary>
		static public string Formula2XDataRegap(string sFormula)
		{
			if (sFormula == null || !sFormula.Contains(Delimiter))
				return null;

			string sName = Formula2TagName(sFormula);
			if (su.Equals(sName, acad.FormulaXData))
				return "";

			if (!sName.StartsWith(acad.FormulaXData))
				return null;

			return sName.Substring(acad.FormulaXData.Length + 1);

		}

		/// <summary>
		/// Returns the literal text "null" when the formula is not an xdata formula, the handle is
		/// 0, or no database is found for the file. Returns "" when the handle resolves to no
		/// entity.
		/// </summary>
		static public string GetXData(string sFile, long lHandle, string sFormula)
		{
			string sXDataName = Formula2XDataRegap(sFormula);
			if (sXDataName == null)
				return "null";
			Database db = acad.GetDatabase(sFile);
			if (lHandle == 0 || db == null)
				return "null";
			using (Transaction t = db.TransactionManager.StartTransaction())
			{
				using (Entity entity = acad.Handle2Entity(t, db, lHandle, OpenMode.ForRead))
				{
					if (entity != null)
						return acadUtil.XData2String(entity, sXDataName);
					else
					{
						return "";
					}
				}
			}
		}

		/// <summary>
		/// A plain tag without Delimiter is tested as is, since Formula2TagName returns such input
		/// unchanged.
		/// </summary>
		static public bool IsXDataFormula(string sFormula)
		{
			if (sFormula == null)
				return false;
			string sName = Formula2TagName(sFormula);
			return (su.Equals(sName, acad.FormulaXData) || sName.StartsWith(acad.FormulaXData));
		}

		/// <summary>
		/// A formula and a plain tag match on the formula's tag name. Two formulas match only when
		/// identical as text, and two different plain tags never match.
		/// </summary>
		public static bool IsEqualFormula(string sFormula, string strTagName)
		{
			if (su.Equals(sFormula, strTagName))
				return true;
			if (sFormula.Contains(Delimiter) && !strTagName.Contains(Delimiter))
			{
				return su.Equals(strTagName, Formula2TagName(sFormula));
			}
			if (!sFormula.Contains(Delimiter) && strTagName.Contains(Delimiter))
			{
				return su.Equals(sFormula, Formula2TagName(strTagName));
			}
			return false;
		}

		static public string Formula2TagName(string sFormula)
		{
			if (sFormula == null || !sFormula.Contains(Delimiter))
				return sFormula;
			return GetFormulaSub(sFormula, 2);
		}
		static public string Formula2AttCode(string sFormula)
		{
			if (sFormula == null || !sFormula.Contains(Delimiter))
				return "";
			return GetFormulaSub(sFormula, 5);
		}
		static public bool Formula2HasField(string sFormula)
		{
			return (Formula2AttCode(sFormula) == "F");
		}
		static public int Formula2PropertyType(string sFormula)
		{
			return su.String2Int(GetFormulaSub(sFormula, 3));
		}
		static public int Formula2AllowedValuesCount(string sFormula)
		{
			return su.String2Int(GetFormulaSub(sFormula, 4));
		}
		/// <summary>
		/// Any exception while parsing slot 1 leaves the result as String.
		/// </summary>
		static public StorageType Formula2Type(string sFormula)
		{
			StorageType stortype = StorageType.String;
			try
			{
				stortype = (StorageType)su.String2Int(GetFormulaSub(sFormula, 1));
			}
			catch
			{ }
			return stortype;
		}

		/// <summary>
		/// Asks su.String2Array for iPos + 1 pieces and returns the one at iPos. An empty input,
		/// too few pieces or any exception yields "".
		/// </summary>
		static public string GetFormulaSub(string sFormula, int iPos)
		{
			if (string.IsNullOrEmpty(sFormula))
				return "";
			try
			{
				string[] sarr = su.String2Array(sFormula, Delimiter, iPos + 1);
				return sarr[iPos];
			}
			catch
			{ }
			return "";
		}
		/// <summary>
		/// Any exception while parsing slot 0 leaves the result as UnknownAttribute.
		/// </summary>
		static public EntType Formula2EntType(string sFormula)
		{
			EntType enttype = EntType.UnknownAttribute;
			try
			{
				enttype = (EntType)su.String2Int(GetFormulaSub(sFormula, 0));
			}
			catch
			{ }
			return enttype;
		}

		/// <summary>
		/// Example: a dynamic property with prompt "Width", propertyType 2 and a double value gives
		/// "Width (DynamicAttribute - Distance-&gt;Double)", with "Distance" localised by gc.S.
		/// Without a prompt, the tag name is used.
		/// </summary>
		public string Description
		{
			get
			{
				string s = "";
				try
				{
					if (entType == EntType.DynamicAttribute)
					{
						if (propertyType == 1)
							s = " - " + gc.S("Angular");                                 // LANG " - angle";
						else if (propertyType == 2)
							s = " - " + gc.S("Distance");                                // LANG " - distance";
						else if (propertyType == 3)
							s = " - " + gc.S("Area");                                     // LANG " - area";
					}
				}
				catch
				{ }
				s = s + "->" + type.ToString();
				return (string.IsNullOrEmpty(prompt) ? Name : prompt) + " (" + entType.ToString() + s + ")";
			}
		}

		/// <summary>
		/// Compares the exact runtime type. Int16, Int32 and Int64 map to Integer, Single and
		/// Double to Double, string to String, and ObjectId to ObjectId. Null and every other type,
		/// such as decimal or byte, give None.
		/// </summary>
		static public StorageType GetType(object oValue) 
		{
			if (oValue != null)
			try
			{
				Type type = oValue.GetType();
				if (type == "xx".GetType() || type == Type.GetType("System.String", false, true))
				{
					return StorageType.String;
				}
				if (type == 1.GetType() || type == Type.GetType("System.Int32", false, true) ||
										   type == Type.GetType("System.Int16", false, true) ||
										   type == Type.GetType("System.Int64", false, true))
				{
					return StorageType.Integer;
				}
				if (type == 0.1.GetType() || type == Type.GetType("System.Double", false, true) ||
												type == Type.GetType("System.Single", false, true))
				{
					return StorageType.Double;
				}
				if (type == typeof(ObjectId))
				{
					return StorageType.ObjectId;
				}
			}
			catch
			{ }
			return StorageType.None;
		}
	}
}
