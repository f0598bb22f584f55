/*
 * Holds one block reference or definition with its attribute records, origin, scale and definition
 * id. The entity kind round-trips through a string flag: GetBlockFlag writes its numeric code, and
 * BlockFlag2EntType casts it back, falling back to UnknownObject when parsing throws.
 */
using System.Collections.Generic;

using  Teigha.Runtime;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace lantara.datamngr
{
	public class CBlock : CEntity
	{
		public string blockName;
		public List<CAttrib> pAtribList = new List<CAttrib>();
		public bool isEmpty;

		public ObjectId blockDefId;
		public Scale3d scale;
		public Point3d pointOrigin;

		public EntType entType = EntType.UnknownObject;

		public CBlock(EntType eType)
		{
			entType = eType;
		}
		public string GetBlockFlag()
		{
			int iFlag = entType.GetHashCode();
			return iFlag.ToString();
		}
		static public bool IsAecObject(string flag)
		{
			return (false);
		}
		static public EntType BlockFlag2EntType(string flag)
		{
			try
			{
				return (EntType)su.String2Int(flag);
			}
			catch
			{ }
			return EntType.UnknownObject;
		}
	}
}
