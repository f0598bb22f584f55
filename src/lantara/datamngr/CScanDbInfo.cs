/*
 * Collects the options for one drawing scan. Each Read* property adds or removes one EntType in a
 * duplicate-free list, while the layer mask, block mask and source flags are plain fields. Some
 * getters also return true when UnknownObject is set, so ReadAllObjects switches those categories
 * on regardless of their own flag. ReadAllProperties is stored under UnknownAttribute, and
 * ReadAecObjects always reads false even after being set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace lantara.datamngr
{
	public class CScanDbInfo
	{
		private List<EntType> entTypes = new List<EntType>();
        private string m_sLayerMask = "";

		public string strBlockMask;
		public int iValidEntity;
		public bool bFromModelSpace = true;
		public bool bFromLayouts = false;
		public bool bFromXref = false;
		/// <summary>
		/// Checked by CAttrib.Init before opening an attribute's field.
		/// </summary>
		public bool ReadAttFields = true;
		public CExtDWG pXrefDWG;
		public bool bAttCheckLength = false;

		public CScanDbInfo(string blockMask)
		{
			strBlockMask = blockMask;
		}

		/// <summary>
		/// Skips duplicates, so a single Remove is enough to clear a flag.
		/// </summary>
		public void Add(EntType entType)
		{
			if (!IsSet(entType))
				entTypes.Add(entType);
		}
		public void Remove(EntType entType)
		{
			if (IsSet(entType))
				entTypes.Remove(entType);
		}
		public bool IsSet(EntType entType)
		{
			return entTypes.Contains(entType);
		}
		public void Set(EntType entType, bool bSet)
		{
			if (bSet)
				Add(entType);
			else
				Remove(entType);
		}

		//block reference
		public bool ReadBlockRef
		{
			set { Set(EntType.BlockRef, value); }
			get { return IsSet(EntType.BlockRef); }
		}

		//block definition
		public bool ReadBlockDef
		{
			set { Set(EntType.BlockDef, value); }
			get { return IsSet(EntType.BlockDef); }
		}

		//attributes
		public bool ReadAtrib
		{
			set { Set(EntType.BlockAttribute, value); }
			get { return IsSet(EntType.BlockAttribute); }
		}
		//emptyBlocks
		public bool ReadEmptyBlocks
		{
			set { Set(EntType.BlockRefEmpty, value); }
			// Also true whenever ReadAllObjects is on, so setting this to false alone does not
			// make it read false.
			get { return IsSet(EntType.BlockRefEmpty) || IsSet(EntType.UnknownObject); }
		}
		//ConstAtt
		public bool ReadConstAttrib
		{
			set { Set(EntType.ConstantAttribute, value); }
			get { return IsSet(EntType.ConstantAttribute) || IsSet(EntType.UnknownObject); }
		}
		//InfoExtents
		public bool ReadExtents
		{
			set { Set(EntType.Extents, value); }
			get { return IsSet(EntType.Extents); }
		}
		//EmptyAtt
		public bool ReadEmptyAttrib
		{
			set { Set(EntType.EmptyAttribute, value); }
			get { return IsSet(EntType.EmptyAttribute); }
		}

		//dynamicblock
		public bool ReadDynamicBlocks
		{
			set { Set(EntType.DynamicBlock, value); }
			get { return IsSet(EntType.DynamicBlock) || IsSet(EntType.UnknownObject); }
		}

		//anonymousBlock
		public bool ReadAnonymousBlocks
		{
			set { Set(EntType.AnonymousBlock, value); }
			get { return IsSet(EntType.AnonymousBlock) || IsSet(EntType.UnknownObject); }
		}

		//archDesktop objects
		public bool ReadAecObjects
		{
			set { Set(EntType.AecObject, value); }
			// The setter still records AecObject, but the getter ignores it.
			get { return false; }
		}

		public bool IsLayerFilter
		{
			// An empty mask or "*" lets every layer pass, so no filtering applies.
			get { return !string.IsNullOrEmpty(m_sLayerMask) && m_sLayerMask != "*"; }
		}
		public string LayerMask
		{
			get { return m_sLayerMask; }
			set { m_sLayerMask = value; }
		}

		//archDesktop properties
		public bool ReadAecProperties
		{
			set { Set(EntType.AecProperty, value); }
			get { return IsSet(EntType.AecProperty); }
		}

		//common properties
		public bool ReadAllProperties
		{
			// Backed by UnknownAttribute rather than a dedicated flag. CAttrib.Init checks it
			// before copying style and geometry.
			set { Set(EntType.UnknownAttribute, value); }
			get { return IsSet(EntType.UnknownAttribute); }
		}
		//attSynonym
		public bool ReadAttDefinition
		{
			set { Set(EntType.AttDefinitionTable, value); }
			get { return IsSet(EntType.AttDefinitionTable); }
		}
		public bool ReadAllObjects
		{
			set { Set(EntType.UnknownObject, value); }
			get { return IsSet(EntType.UnknownObject); }
		}

		public bool bCurrentDWG;

	}
}
