/*
 * Reads and writes block references in BricsCAD drawings, whether they are open in the editor or
 * reached only as a database: attributes, dynamic properties, xdata, layers, layouts, fields and
 * marker polylines. Most writers follow one sequence. They take the open document or else the
 * file's database, lock the document, and open the entity by handle in a transaction. They then
 * change and commit it, release the lock, and refresh the screen or flag the drawing as changed.
 * Reading starts at ScanDb, which walks model and paper space, follows xrefs one level deep, and
 * turns matching references into CBlock objects through BlockRef2BlockObj.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using lantara.datamngr.Autocad;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;
using Acad = Bricscad.ApplicationServices;
using BrxApp = Bricscad.ApplicationServices.Application;


namespace lantara.datamngr
{
	/// <summary>
	/// Holds no fields. Every member is static and takes its database, transaction, file name or
	/// handle from the caller, so no state carries over between calls.
	/// </summary>
	internal static class acadUtil
	{
		/// <summary>
		/// Native entry point of the field dialog for 32-bit hosts. is64bits chooses between this
		/// import and the 64-bit one, which differ only in the export name. The dialog hands back a
		/// native field pointer through Field and reports success in its return value.
		/// </summary>
		[DllImport("AcFdUi.arx", EntryPoint = "?AcFdUiInvokeFieldDialog@@YAHAAPAVAcDbField@@HPAVAcDbDatabase@@PAVCWnd@@@Z", CharSet = CharSet.Auto)]
		private static extern bool AcFdUiInvokeFieldDialog_32(out IntPtr Field, bool edit, IntPtr database, IntPtr wnd);

		/// <summary>
		/// 64-bit counterpart of the import above. Every caller in this class picks one of the pair
		/// through is64bits, so a new caller must do the same.
		/// </summary>
		[DllImport("AcFdUi.arx", EntryPoint = "?AcFdUiInvokeFieldDialog@@YAHAEAPEAVAcDbField@@HPEAVAcDbDatabase@@PEAVCWnd@@@Z", CharSet = CharSet.Auto)]
		private static extern bool AcFdUiInvokeFieldDialog_64(out IntPtr Field, bool edit, IntPtr database, IntPtr wnd);

		/// <summary>
		/// Packs the host version into one number from the first two entries of split, as first ×
		/// 10 + second; entries 21 and 2 give 212. The debug line logs the raw version next to the
		/// packed value.
		/// </summary>
		public static int GetAcadVersion()
		{
			string[] split = su.String2Array(BrxApp.Version.ToString(), ".", 2);
			int iRet = su.String2Int(split[0]) * 10 + su.String2Int(split[1]);
			gc.DebugMsg("BRICSCAD version=" + BrxApp.Version?.ToString() + " => " + iRet.ToString());
			return iRet;
		}

		/// <summary>
		/// True when the PLATFORM system variable text contains "64" after its first character; a
		/// match at index 0 counts as false because IndexOf must be greater than zero. It is read
		/// again on every access, not cached.
		/// </summary>
		public static bool is64bits
		{
			get { return BrxApp.GetSystemVariable("PLATFORM").ToString().IndexOf("64") > 0; }
		}

		//=========================  CAD field ====================
		[CommandMethod("showFieldDialog")]
		public static void showFieldDialog()
		{
			Database dbCur = BrxApp.DocumentManager.MdiActiveDocument.Database;

			IntPtr ptrField = IntPtr.Zero;
			bool bReturn = false;
			if (is64bits)
				bReturn = AcFdUiInvokeFieldDialog_64(out ptrField, false, dbCur.UnmanagedObject, IntPtr.Zero);
			else
				bReturn = AcFdUiInvokeFieldDialog_32(out ptrField, false, dbCur.UnmanagedObject, IntPtr.Zero);

			su.MessageInfo("test 2 - ci vymaze");
			IntPtr ptrField2 = IntPtr.Zero;
			if (is64bits)
				AcFdUiInvokeFieldDialog_64(out ptrField2, false, dbCur.UnmanagedObject, IntPtr.Zero);
			else
				AcFdUiInvokeFieldDialog_32(out ptrField2, false, dbCur.UnmanagedObject, IntPtr.Zero);


			if (bReturn == true && ptrField != IntPtr.Zero)
			{
				// DisposableWrapper.Create with autoDelete set to false wraps the native pointer
				// without letting disposal of the managed wrapper delete the native field.
				Field newField = (Teigha.DatabaseServices.Field)DisposableWrapper.Create(typeof(Teigha.DatabaseServices.Field), ptrField, false);
				if (newField != null)
				{
					su.MessageInfo("newField.GetFieldCode=" + newField.GetFieldCode());
					// ptrField is reset to the wrapped field's own native pointer before the call
					// that opens the dialog with edit set to true.
					ptrField = newField.UnmanagedObject;
					if (is64bits)
						bReturn = AcFdUiInvokeFieldDialog_64(out ptrField, true, dbCur.UnmanagedObject, IntPtr.Zero);
					else
						bReturn = AcFdUiInvokeFieldDialog_32(out ptrField, true, dbCur.UnmanagedObject, IntPtr.Zero);

					if (bReturn == true && ptrField != IntPtr.Zero)
					{
						newField = (Teigha.DatabaseServices.Field)DisposableWrapper.Create(typeof(Teigha.DatabaseServices.Field), ptrField, false);
					}
					su.MessageInfo("=> newField.GetFieldCode=" + newField.GetFieldCode());
				}
			}
		}


		/// <summary>
		/// Lets the user create or edit the field behind one attribute of a block reference, found
		/// by file, handle and tag. On success strText returns the attribute's text. Returns false
		/// for an empty tag, a zero handle, an unobtainable database, a cancelled dialog, or an
		/// attribute that cannot be opened for write. strText is cleared first, so every failure
		/// leaves it empty.
		/// </summary>
		public static bool EditFieldCode(string sFile, long lHandle, string strTag, Form parent, ref string strText)
		{
			strText = "";

			DocumentLock docLock = null;
			Acad.Document acDocTarget = null;
			Database db = null;
			bool bRet = false;

			try
			{
				if (string.IsNullOrEmpty(strTag) || lHandle == 0)
					return false;

				gc.DebugMsg("EditFieldCode  " + sFile + " H:" + lHandle.ToString());

				// An open document is preferred, so its database and lock are used. Otherwise the
				// database is obtained from the file and acDocTarget stays null, which later skips
				// the screen refresh.
				acDocTarget = acad.GetOpenedDocument(sFile);
				if (acDocTarget != null) db = acDocTarget.Database;
				else db = acad.GetDatabase(sFile, false);

				if (db == null)
				{
					gc.DebugMsg("EditFieldCode pDb == null");
					return false;
				}

				// Both early returns above happen before this lock is taken, so the single release
				// after the try block covers every path that takes it, the exception path
				// included.
				docLock = acad.GetDocumentLock(acDocTarget);

				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					using (Entity ent = acad.Handle2Entity(tr, db, lHandle, OpenMode.ForRead))
					{
						BlockReference pRef = ent as BlockReference;
						if (pRef != null)
						{
							Field pField = null;
							Field pFieldWork = null;

							using (AttributeReference attRef = GetAttributeReference(tr, pRef, strTag))
							{

								if (attRef != null && attRef.HasFields)
								{
									ObjectId fieldId = attRef.GetField();
									// If no field comes back for the default key, the TEXT key is
									// tried before deciding the attribute has none.
									if (fieldId.IsNull)
									{
										gc.DebugMsg("GetField(TEXT)");
										fieldId = attRef.GetField("TEXT");
									}

									gc.DebugMsg("att " + attRef.Tag + "=" + attRef.TextString + " objId=" + fieldId.OldIdPtr.ToString()
										 + "   GetField(TEXT)=" + attRef.GetField("TEXT").OldIdPtr.ToString());


									if (!fieldId.IsNull)
									{
										// The existing field is opened for write so its code can
										// be replaced in place. The dialog edits a separate Field
										// built from that code, never the attribute's own field
										// object.
										pField = (Field)tr.GetObject(fieldId, OpenMode.ForWrite, false, true);
										pFieldWork = new Field(pField.GetFieldCode(), true);
									}
								}

								// bEdit is true exactly when a working copy exists, so the dialog
								// opens in edit mode for an existing field and in create mode
								// otherwise.
								Field pFieldNew = EditField(db, pFieldWork, pFieldWork != null, parent);
								if (pFieldNew != null && acad.UpgradeOpen(attRef))
								{
									string strTest = pFieldNew.GetFieldCode();
									gc.DebugMsg(" pFieldNew.GetFieldCode()=" + strTest
										 + " pFieldNew.HasFields=" + pFieldNew.HasFields);

									if (pField == null || pFieldNew.UnmanagedObject != pField.UnmanagedObject)
										gc.DebugMsg("pFieldNew != pField");
									else
										gc.DebugMsg("pFieldNew == pField");

									// With no previous field, the dialog's field is new: it is
									// registered with the transaction before SetField attaches it,
									// then evaluated so the attribute shows its value. With an
									// existing field, only the new code is copied into it and the
									// working copy is disposed.
									if (pField == null)
									{
										gc.DebugMsg("SetField(pFieldNew)");
										tr.AddNewlyCreatedDBObject(pFieldNew, true);
										attRef.SetField(pFieldNew);
										pFieldNew.Evaluate();
									}
									else
									{
										pField.SetFieldCode(strTest);
										pField.Evaluate();
										if (pFieldWork != null) pFieldWork.Dispose();
									}

									// Read after Evaluate, so strText reflects the evaluated field
									// rather than the code that was just set.
									strText = CAttrib.GetText(attRef);

									gc.DebugMsg("att " + attRef.Tag + "=" + attRef.TextString
										 + " strText=" + strText
										 + "   GetField()=" + attRef.GetField().OldIdPtr.ToString() + " pField.GetStringValue()="
										 + (pField == null ? "" : pField.GetStringValue()));

									bRet = true;
								}
								else if (pFieldWork != null)
									pFieldWork.Dispose();
							}
						}

						// Commit runs even when the handle is not a block reference or no field
						// was chosen. Only an exception skips it, and the transaction is then
						// rolled back when it is disposed.
						tr.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "EditFieldCode");
			}

			if (docLock != null) docLock.Dispose();

			// A screen refresh needs an open document, whereas ExtDwgChanged is called on every
			// success whether or not the drawing is open.
			if (bRet && acDocTarget != null) acad.UpdateScreen(acDocTarget);
			if (bRet) acad.ExtDwgChanged(db);


			return bRet;
		}

		/// <summary>
		/// Shows the field dialog for db, parented to the given form when there is one, and wraps
		/// whatever field pointer the dialog returns. null means the dialog failed or returned no
		/// field. The wrapper does not own the native field, so the caller decides whether to add
		/// it to a transaction or dispose it, as EditFieldCode does.
		/// </summary>
		public static Field EditField(Database db, Field pField, bool bEdit, Form parent)
		{
			IntPtr ptrField = pField == null ? IntPtr.Zero : pField.UnmanagedObject;
			gc.DebugMsg("EditField  ptrField=" + ptrField.ToString());

			bool bReturn = false;
			if (is64bits)
				bReturn = AcFdUiInvokeFieldDialog_64(out ptrField, bEdit, db.UnmanagedObject, parent == null ? IntPtr.Zero : parent.Handle);
			else
				bReturn = AcFdUiInvokeFieldDialog_32(out ptrField, bEdit, db.UnmanagedObject, parent == null ? IntPtr.Zero : parent.Handle);

			gc.DebugMsg("bReturn=" + bReturn.ToString()
				+ " ptrField=" + ptrField.ToString());

			if (bReturn == true && ptrField != IntPtr.Zero)
				return (Field)DisposableWrapper.Create(typeof(Field), ptrField, false);

			return null;
		}

		#region DATA ====================================================
		/// <summary>
		/// Vrati ObjectId nove vytvoreneho bloku
		/// </summary>
		/// <param name="dr"></param>
		/// <param name="db"></param>
		/// <param name="acBlkTbl"></param>
		/// <param name="acCurSpaceBlkTblRec"></param>
		/// <param name="trx"></param>
		/// <returns></returns>
		public static ObjectId DataRow2BlockReference(DataRow dr, Database db,
						BlockTable acBlkTbl, BlockTableRecord acCurSpaceBlkTblRec, Transaction trx)
		{
			// Builds one block reference from a data row in the caller's transaction and space
			// record. It uses the BlockName, PointOrigin_X, PointOrigin_Y and PointOrigin_Z
			// columns and the optional Rotation, ColorIndex and Layer columns. Each attribute
			// takes a value column plus optional ':ColorIndex' and ':Layer' columns. Returns
			// ObjectId.Null when the block name is missing from acBlkTbl. Once the reference is
			// appended, its id is returned even if a later attribute step throws.
			ObjectId retId = ObjectId.Null;

			try
			{
				gc.DebugMsg("DataRow2BlockReference 1 ");
				string strName = dm.GetValue(dr, "BlockName");

				// Only block definitions already present in this drawing can be inserted; an
				// unknown name ends the row with a null id.
				if (!acBlkTbl.Has(strName))
				{
					gc.DebugMsg("DataRow2BlockReference " + strName + " neexistuje v BlockTable");
					return ObjectId.Null;
				}

				BlockTableRecord blockObj = acBlkTbl[strName].GetObject(OpenMode.ForRead) as BlockTableRecord;
				gc.DebugMsg("DataRow2BlockReference 2: " + strName);
				if (blockObj.ObjectId == ObjectId.Null)
					return ObjectId.Null;

				// Cteni

				Point3d insPt = new Point3d(su.String2Double(dm.GetValue(dr, "PointOrigin_X")), su.String2Double(dm.GetValue(dr, "PointOrigin_Y")), su.String2Double(dm.GetValue(dr, "PointOrigin_Z")));
				gc.DebugMsg("DataRow2BlockReference 3: " + dm.GetValue(dr, "PointOrigin_X"));
				using (BlockReference blkRef = new BlockReference(insPt, blockObj.ObjectId))
				{
					gc.DebugMsg("DataRow2BlockReference 4 Layer=" + dm.GetValue(dr, "Layer"));

					// Rotation and ColorIndex are set only when their cells are non-empty, so an
					// empty cell keeps the defaults of a new reference.
					if (dm.GetValue(dr, "Rotation") != "")
						blkRef.Rotation = su.String2Double(dm.GetValue(dr, "Rotation"));
					if (dm.GetValue(dr, "ColorIndex") != "")
						blkRef.ColorIndex = su.String2Int(dm.GetValue(dr, "ColorIndex"));

					// The space record arrives open for read. It is upgraded just for the append
					// and downgraded again, because InsertBlocksFromDataTable passes the same
					// record for every row of that layout.
					acCurSpaceBlkTblRec.UpgradeOpen();
					acCurSpaceBlkTblRec.AppendEntity(blkRef);
					acCurSpaceBlkTblRec.DowngradeOpen();
					// The reference is added to the database before SetLayer opens it for write
					// and before attributes are appended to its collection.
					trx.AddNewlyCreatedDBObject(blkRef, true);
					retId = blkRef.ObjectId;

					if (dm.GetValue(dr, "Layer") != "") SetLayer(blkRef, dm.GetValue(dr, "Layer"));

					foreach (ObjectId id in blockObj)
					{
						AttributeDefinition attDef = id.GetObject(OpenMode.ForRead)
														 as AttributeDefinition;

						// Constant definitions are skipped here. LoadAttributeDefinition reads
						// constant values from the definition instead.
						if (attDef != null && !attDef.Constant)
						{
							using (AttributeReference attRef = new AttributeReference())
							{
								attRef.SetAttributeFromBlock(attDef, blkRef.BlockTransform);
								// The value column is 'ATT:' plus the tag, or else the bare tag.
								// For tag NAME, ATT:NAME is used if it exists, otherwise NAME if
								// that exists. With neither column, strCol stays ATT:NAME and the
								// text is whatever dm.GetValue returns for it.
								string strCol = "ATT:" + attRef.Tag;
								if (!dr.Table.Columns.Contains(strCol))
								{
									if (dr.Table.Columns.Contains(attRef.Tag))
										strCol = attRef.Tag;
								}
								attRef.TextString = dm.GetValue(dr, strCol);

								// The attribute is appended and registered before its color and
								// layer are applied. The suffixed columns are keyed off strCol, so
								// for tag NAME read through ATT:NAME they are ATT:NAME:ColorIndex
								// and ATT:NAME:Layer.
								blkRef.AttributeCollection.AppendAttribute(attRef);
								trx.AddNewlyCreatedDBObject(attRef, true);

								if (dr.Table.Columns.Contains(strCol + ":ColorIndex"))
									if (dm.GetValue(dr, strCol + ":ColorIndex") != "")
									{
										gc.DebugMsg("DataRow2BlockReference Att ColorIndex ");
										attRef.ColorIndex = su.String2Int(dm.GetValue(dr, strCol + ":ColorIndex"));
									}

								if (dr.Table.Columns.Contains(strCol + ":Layer"))
									if (dm.GetValue(dr, strCol + ":Layer") != "") SetLayer(attRef, dm.GetValue(dr, strCol + ":Layer"));

							}
						}
					}
				}

				gc.DebugMsg("DataRow2BlockReference 8 ");
				gc.DebugMsg("DataRow2BlockReference 9 ");
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "DataRow2BlockReference");
			}

			return retId;
		}

		/// <summary>
		/// Maps a layout name to the block table record holding its entities. An empty name, Model
		/// or ModelSpace gives model space, and a name found in the layout dictionary gives that
		/// layout's record. Anything else, including a lookup that throws, falls back to the block
		/// table's paper-space record.
		/// </summary>
		public static ObjectId Layout2BTR(BlockTable acBlkTbl, string sLayout, Database db, Transaction tx)
		{
			ObjectId retObjId = ObjectId.Null;
			if (sLayout == "" || su.Equals(sLayout, "Model") || su.Equals(sLayout, "ModelSpace"))
			{
				return acBlkTbl[BlockTableRecord.ModelSpace];
			}
			try
			{
				retObjId = acBlkTbl[BlockTableRecord.PaperSpace];
				DBDictionary layoutDict = tx.GetObject(db.LayoutDictionaryId, OpenMode.ForRead) as DBDictionary;
				ObjectId layoutObjId;
				if (layoutDict.Contains(sLayout))
				{
					layoutObjId = layoutDict.GetAt(sLayout);
					Layout layout = tx.GetObject(layoutObjId, OpenMode.ForRead) as Layout;
					retObjId = layout.BlockTableRecordId;
				}
				gc.DebugMsg("Layout2BTR " + sLayout + " => " + retObjId);
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "Layout2BTR");
			}

			if (retObjId == ObjectId.Null)
				retObjId = acBlkTbl[BlockTableRecord.PaperSpace];

			return retObjId;
		}

		/// <summary>
		/// Inserts one block reference per row of dt into the drawing and layout named by its DWG
		/// and Layout values, and returns how many were created. Rows are grouped first, so each
		/// drawing gets one transaction and each layout's record is opened once. Example: rows (A,
		/// Model), (A, Sheet), (A, Model) and (B, Model) give A → [Model, Sheet] and B → [Model].
		/// </summary>
		public static int InsertBlocksFromDataTable(System.Data.DataTable dt)
		{
			int iResult = 0;
			try
			{

				// The key is the DWG value and the value is that drawing's distinct layouts in
				// first-seen order. Comparisons are exact, so names that differ only in case form
				// separate groups.
				Dictionary<String, List<String>> dict = new Dictionary<string, List<string>>();
				foreach (DataRow dr in dt.Rows)
				{
					string strDwg = dm.GetValue(dr, "DWG");
					string strLayout = dm.GetValue(dr, "Layout");

					if (!dict.ContainsKey(strDwg))
					{
						List<String> cList = new List<string>();
						cList.Add(strLayout);
						dict.Add(strDwg, cList);
					}
					else
					{
						List<String> cList = dict[strDwg];
						if (!cList.Contains(strLayout))
							cList.Add(strLayout);
					}
				}

				DocumentLock lockDoc = null;
				Acad.Document acDocTarget = null;
				Database dbExt = null;

				foreach (KeyValuePair<String, List<String>> kvp in dict)
				{
					string strFile = kvp.Key;
					List<String> cLayoutList = kvp.Value;
					acDocTarget = acad.GetOpenedDocument(strFile);
					if (acDocTarget != null) dbExt = acDocTarget.Database;
					else
					{
						gc.DebugMsg("InsertBlocksFromDataTable  EXTERNY DWG " + strFile);
						// The second argument is true here, as in the other writers, while the
						// read-only lookups in EditFieldCode and Cell2List pass false.
						dbExt = acad.GetDatabase(strFile, true);
						gc.DebugMsg("InsertBlocksFromDataTable  po acad.GetDatabase ");
					}

					// A drawing that cannot be obtained is skipped: its rows are not counted and
					// the remaining drawings still run.
					if (dbExt == null)
					{
						gc.DebugMsg("InsertBlocksFromDataTable " + strFile + "!!!! pDb == null ");
						continue;
					}

					lockDoc = acad.GetDocumentLock(acDocTarget);

					gc.DebugMsg("InsertBlocksFromDataTable " + strFile + " START " + dbExt.Filename);
					using (Transaction trans = dbExt.TransactionManager.StartTransaction())
					{
						using (BlockTable acBlkTbl = trans.GetObject(dbExt.BlockTableId, OpenMode.ForRead) as BlockTable)
						{
							foreach (string sLayout in cLayoutList)
							{
								ObjectId idLayout = Layout2BTR(acBlkTbl, sLayout, dbExt, trans);

								using (BlockTableRecord acCurSpaceBlkTblRec = trans.GetObject(idLayout, OpenMode.ForRead) as BlockTableRecord)
								{
									// All rows are scanned again for each layout. A row is
									// inserted only when both its DWG and its Layout value equal
									// the current group exactly.
									foreach (DataRow dr in dt.Rows)
									{
										if (dm.GetValue(dr, "DWG") != strFile) continue;
										if (dm.GetValue(dr, "Layout") != sLayout) continue;

										gc.DebugMsg("DWG " + strFile
										  + " Layout=" + dm.GetValue(dr, "Layout")
										  + " idLayout=" + idLayout
										  + " blockName=" + dm.GetValue(dr, "BlockName"));

										if (DataRow2BlockReference(dr, dbExt, acBlkTbl, acCurSpaceBlkTblRec, trans) != ObjectId.Null)
											iResult++;

									}
								}
							}
						}

						gc.DebugMsg("pred Commit ");
						// One commit per drawing, so every block inserted into that drawing
						// becomes permanent together, after all of its layouts are done.
						trans.Commit();
						gc.DebugMsg("po   Commit ");
					}

					// The lock is released per drawing after its commit. An exception leaves the
					// whole loop through the outer catch, and the count reached so far is
					// returned.
					if (lockDoc != null)
						lockDoc.Dispose();
				}

			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "InsertBlocksFromDataTable");
			}

			return iResult;
		}

		#endregion




		#region CLONE HELPERS

		/// <summary>
		/// Resolves the entity this one was cloned from, using the first handle in its
		/// EAKL_CLONE_OF xdata. The lookup is in the same database and does not create an id. A
		/// null entity or a missing handle gives a null ObjectId.
		/// </summary>
		public static ObjectId CloneGetOriginal(Entity pEnt)
		{
			ObjectId objId = new ObjectId();

			if (pEnt == null)
				return objId;

			long Handle = acadUtil.Xdata2Handle(pEnt, "EAKL_CLONE_OF");
			if (Handle == 0) return objId;

			objId = pEnt.Database.GetObjectId(false, new Handle(Handle), 0);

			return objId;
		}

		/// <summary>
		/// True when the EAKL_CLONE_OF xdata holds a non-zero handle; whether that original still
		/// exists is not checked.
		/// </summary>
		public static bool IsClone(Entity pEnt)
		{
			if (pEnt == null) return false;
			if (acadUtil.Xdata2Handle(pEnt, "EAKL_CLONE_OF") == 0) return false;
			return true;
		}

		#endregion
		#region XDATA

		/// <summary>
		/// Flattens all xdata of the entity through Resbuf2String; a null entity gives an empty
		/// string.
		/// </summary>
		public static string XData2String(Entity ent)
		{
			if (ent != null)
				using (ResultBuffer rb = ent.XData)
					return acadUtil.Resbuf2String(rb);
			else
				return "";
		}

		/// <summary>
		/// The selector has the form regapp, regapp|code or regapp|code.n. Only that application's
		/// xdata is read, and its leading '1001|regapp¤' item is cut off: regapp length plus 6
		/// characters, for '1001|' and the separator. A code part of two or more characters keeps
		/// only entries of cPars starting with code plus '|'. With .n the n-th such value is
		/// returned; otherwise all such values are joined with '¤'.
		/// </summary>
		public static string XData2String(Entity ent, string _sRegap)
		{
			if (String.IsNullOrEmpty(_sRegap))
				return XData2String(ent);

			if (ent == null)
				return "";

			string sRegap = _sRegap;
			int iPos = _sRegap.IndexOf('|');
			string strReg2 = "";
			// iPos > 0 requires a non-empty regapp before the '|'. A selector starting with '|' is
			// used whole as the regapp name.
			if (iPos > 0)
			{
				sRegap = _sRegap.Substring(0, iPos);
				strReg2 = _sRegap.Substring(iPos + 1);
			}

			string sResult = "";
			using (ResultBuffer rb = ent.GetXDataForApplication(sRegap))
			{
				sResult = acadUtil.Resbuf2String(rb);

				if (sResult.StartsWith("1001|" + sRegap + "¤"))
					sResult = sResult.Substring(sRegap.Length + 6);
			}

			// A code part shorter than two characters means no filtering, and the stripped text is
			// returned as is.
			if (strReg2.Length < 2)
				return sResult;

			string[] cPars = su.String2Array(sResult, "¤", 1);
			// iPos is reused here. With no '.' it becomes -1, and '.0' makes it 0. Neither can
			// equal a counter that starts at 1, so both cases end up joining all matches.
			iPos = strReg2.IndexOf('.');
			if (iPos > 0)
			{
				string strTmp = strReg2;
				strReg2 = strTmp.Substring(0, iPos);
				iPos = su.String2Int(strTmp.Substring(iPos + 1));
			}

			sResult = "";
			int iCounter = 0;
			foreach (string sPar in cPars)
			{
				// Example with entries 1000|a, 1040|2.5 and 1000|b: selector MYAPP|1000.2 returns
				// b, MYAPP|1000 returns a¤b, and MYAPP|1071 returns an empty string.
				if (sPar.StartsWith(strReg2 + "|"))
				{
					iCounter++;
					if (iCounter == iPos)
						return sPar.Substring(strReg2.Length + 1);

					if (iCounter > 1)
						sResult += "¤";
					sResult += sPar.Substring(strReg2.Length + 1);
				}
			}

			return sResult;
		}

		/// <summary>
		/// Replaces the xdata of strRegap on obj with the items encoded in sValue, in the
		/// code|value¤code|value layout that Resbuf2String writes. The regapp is registered first,
		/// since xdata under an unregistered application name is not accepted. Returns false for a
		/// null object, when the object cannot be opened for write, or when building or assigning
		/// the buffer throws.
		/// </summary>
		public static bool SetXData(DBObject obj, string strRegap, string sValue)
		{
			if (obj == null)
				return false;

			try
			{
				if (!acad.UpgradeOpen(obj))
					return false;

				AddRegAppTableRecord(obj.Database, strRegap);

				string[] sPars = su.String2Array(sValue, "¤", 1);

				// The buffer starts with the regapp name item, and the parsed items follow in
				// input order.
				ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, strRegap));
				foreach (string sTV in sPars)
				{
					string[] sPar = su.String2Array(sTV, "|", 2);
					int iCode = su.String2Int(sPar[0]);
					// The value type comes from the DxfCode enum name. Names containing Handle
					// give a Handle built from the numeric text, and Real, Coord, World, Dist or
					// Scale give a double. Int gives an int, Bool a bool, and anything else the
					// raw string. The tests run in that order, so the first matching word decides.
					DxfCode code = (DxfCode)iCode;
					object oValue;
					if (code.ToString().Contains("Handle"))
						oValue = new Handle(su.String2Long(sPar[1]));
					else if (code.ToString().Contains("Real") || code.ToString().Contains("Coord") || code.ToString().Contains("World") || code.ToString().Contains("Dist") || code.ToString().Contains("Scale"))
						oValue = su.String2Double(sPar[1]);
					else if (code.ToString().Contains("Int"))
						oValue = su.String2Int(sPar[1]);
					else if (code.ToString().Contains("Bool"))
						oValue = su.String2Bool(sPar[1]);
					else
						oValue = sPar[1];
					rb.Add(new TypedValue(iCode, oValue));
				}
				gc.DebugMsg(" XDATA " + sValue + " => " + Resbuf2String(rb));
				// Assigning XData replaces the xdata of the applications named in the buffer;
				// xdata of other applications on the object stays.
				obj.XData = rb;
				rb.Dispose();

				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetXData");
			}

			return false;
		}

		/// <summary>
		/// Serialises a result buffer as code|value items joined by '¤'; items 1001 APP and 1000
		/// abc give 1001|APP¤1000|abc. A buffer with exactly one item returns only that item's
		/// value. A null buffer gives an empty string, and a failure during enumeration returns the
		/// exception message instead of data.
		/// </summary>
		public static string Resbuf2String(ResultBuffer xdataResBuf)
		{
			if (xdataResBuf == null) return "";
			string strText = "";
			try
			{
				IEnumerator iter = xdataResBuf.GetEnumerator();
				TypedValue typedVal;
				int iCount = 0;
				string strVal = "";
				while (iter.MoveNext())
				{
					typedVal = (TypedValue)iter.Current;
					if (strText.Length > 0)
						strText = strText + "¤";
					strVal = typedVal.Value.ToString();
					strText += typedVal.TypeCode.ToString() + "|" + strVal;
					iCount++;
				}
				if (iCount == 1) strText = strVal;
			}
			catch (System.Exception ex)
			{
				return ex.Message;
			}

			return strText;
		}

		/// <summary>
		/// Converts a handle in any form found in xdata to its number. A Handle gives its Value, a
		/// string is parsed as hexadecimal ("1A3" gives 419), and a long is returned as is. Any
		/// other object is parsed from its text as hexadecimal. Null or unparsable input gives 0,
		/// which callers treat as "no handle".
		/// </summary>
		public static long ObjectHandle2Long(object obj)
		{
			if (obj == null) return 0;
			try
			{
				if (obj is Handle)
				{
					Handle objHandle = (Handle)obj;
					return objHandle.Value;
				}
				else if (obj is string)
				{
					return Int64.Parse((string)obj, System.Globalization.NumberStyles.HexNumber);
				}
				else if (obj is long)
				{
					return (long)obj;
				}
				return Convert.ToInt64(obj.ToString(), 16);
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "ObjectHandle2Long");
			}
			return 0;
		}

		/// <summary>
		/// Returns the first value under sRegap whose code is Handle or ExtendedDataHandle,
		/// converted by ObjectHandle2Long. Gives 0 for a null entity, for an application without
		/// xdata, or when no handle item is present.
		/// </summary>
		public static long Xdata2Handle(Entity ent, string sRegap)
		{
			if (ent == null)
				return 0;

			using (ResultBuffer rb = ent.GetXDataForApplication(sRegap))
			{
				if (rb != null)
				{
					IEnumerator iter = rb.GetEnumerator();
					while (iter.MoveNext())
					{
						TypedValue pXdataValue = (TypedValue)iter.Current;
						if (pXdataValue.TypeCode == (int)DxfCode.Handle || pXdataValue.TypeCode == (int)DxfCode.ExtendedDataHandle)
						{
							return acadUtil.ObjectHandle2Long(pXdataValue.Value);
						}
					}
				}
				return 0;
			}
		}
		#endregion

		/// <summary>
		/// Prevede vybrane radky na seznam bloku pro posledujici operace s atributy 
		/// </summary>
		/// <param name="pRows"></param>
		/// <returns></returns>
		public static List<CBlock> DmRows2BlockList(CDmRowsObject pRows)
		{
			// Builds a CBlock, with attributes and properties, for every handle of every file row
			// through GetBlockObj; handles that yield null are skipped. The previous cursor is
			// restored after the loop, also when an exception ends it early, and the blocks
			// collected so far are returned.
			Cursor dmCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			List<CBlock> blockList = new List<CBlock>();

			try
			{
				foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
				{
					Database pDb = acad.GetDatabase(rowMulti.File);

					foreach (long lHandle in rowMulti.Handles)
					{
						CBlock pBlock = GetBlockObj(pDb, lHandle);
						if (pBlock != null)
							blockList.Add(pBlock);
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "DmRows2BlockList");
			}

			Cursor.Current = dmCursor;

			return blockList;
		}
		#region ATTRIBUTES


		#region LAYERS AND STYLES

		/// <summary>
		/// Vrati ID textoveho stylu podle jeho nazvu, pokud neexistuje, tak ObjectId.Null
		/// </summary>
		/// <param name="DB"></param>
		/// <param name="StyleName"></param>
		private static Teigha.DatabaseServices.ObjectId GetTextStyleId(Teigha.DatabaseServices.Database DB, string StyleName)
		{
			// The transaction only reads and is disposed without commit. An unknown style name or
			// a null database gives ObjectId.Null.
			ObjectId StyleId = ObjectId.Null;
			try
			{
				if (DB == null) return StyleId;

				using (Teigha.DatabaseServices.Transaction trans = DB.TransactionManager.StartTransaction())
				{
					TextStyleTable oST = (TextStyleTable)(trans.GetObject(DB.TextStyleTableId, OpenMode.ForRead));
					if (oST != null)
					{
						if (oST.Has(StyleName)) StyleId = oST[StyleName];
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetTextStyleId");
			}
			return StyleId;
		}

		/// <summary>
		/// Vrati ID vrstvy podle jejiho nazvu, pokud neexistuje, e vrstva vytvori
		/// </summary>
		/// <param name="DB"></param>
		/// <param name="LayerName"></param>
		private static Teigha.DatabaseServices.ObjectId GetLayerId(Teigha.DatabaseServices.Database DB, string LayerName)
		{
			// A missing layer is created with color index 7, not frozen, and the transaction is
			// committed only in that case; for an existing layer it is just disposed. The layer
			// table is opened for write up front, so the add needs no upgrade.
			ObjectId LayerId = ObjectId.Null;
			if (DB == null) return LayerId;
			try
			{
				using (Teigha.DatabaseServices.Transaction trans = DB.TransactionManager.StartTransaction())
				{
					LayerTable oLT = (LayerTable)(trans.GetObject(DB.LayerTableId, OpenMode.ForWrite));
					if (oLT != null)
					{
						if (oLT.Has(LayerName)) LayerId = oLT[LayerName];
						else
						{
							using (LayerTableRecord ltr = new LayerTableRecord())
							{
								ltr.Name = LayerName;
								ltr.Color = Color.FromColorIndex(ColorMethod.ByAci, 7);
								LayerId = oLT.Add(ltr);
								trans.AddNewlyCreatedDBObject(ltr, true);
								ltr.IsFrozen = false;
							}
							trans.Commit();
						}
					}

				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetLayer");
			}
			return LayerId;
		}

		/// <summary>
		/// Nastavne danou Vrstvu objektu
		/// </summary>
		/// <param name="pEnt"></param>
		/// <param name="sLayer"></param>
		/// <returns></returns>
		private static bool SetLayer(Teigha.DatabaseServices.Entity pEnt, string sLayer, Teigha.DatabaseServices.Database db = null)
		{
			// Takes the database from the entity unless one is passed, opens the entity for write,
			// and assigns the layer by id, creating the layer through GetLayerId when it is
			// missing. If no valid id comes back, the name is assigned directly as a last attempt,
			// but false is returned even then. true means the id path succeeded.
			try
			{
				if (db == null && pEnt != null)
					db = pEnt.Database;

				if (pEnt == null || db == null)
				{
					gc.DebugMsg("SetLayer(" + sLayer + ") db == null ");
					return false;
				}

				if (!acad.UpgradeOpen(pEnt))
					return false;

				if (!string.IsNullOrEmpty(sLayer))
				{
					ObjectId idLayer = GetLayerId(db, sLayer);
					if (idLayer.IsValid)
					{
						pEnt.LayerId = idLayer;
						return true;
					}
					else
					{
						try
						{
							pEnt.Layer = sLayer;
						}
						catch (System.Exception ex)
						{
							gc.DebugMsg("SetLayer(" + sLayer + ") " + ex?.ToString());
						}
					}
				}

			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetLayer " + sLayer);
			}

			return false;
		}

		public static List<String> GetLayers(string sFile)
		{
			// Reads the layer names of a file through its database. A file that yields no database
			// gives an empty list from the overload below.
			return GetLayers(acad.GetDatabase(sFile));
		}

		/// <summary>
		/// Lists all layer names in table order, skipping invalid ids. A failure is logged and the
		/// names gathered so far are returned.
		/// </summary>
		public static List<String> GetLayers(Database db)
		{
			List<String> cList = new List<string>();
			try
			{
				if (db == null)
					return cList;

				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					LayerTable lt = tr.GetObject(db.LayerTableId, OpenMode.ForRead) as LayerTable;

					if (lt == null)
						return cList;

					LayerTableRecord ltr;
					foreach (ObjectId pLayer in lt)
					{
						if (pLayer.IsValid)
						{
							ltr = tr.GetObject(pLayer, OpenMode.ForRead) as LayerTableRecord;
							if (ltr != null)
								cList.Add(ltr.Name);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetLayers2");
			}

			return cList;
		}

		/// <summary>
		/// Lists the names of all text style records, in table order. A record that fails to open
		/// ends the listing through the catch, and the names read before it are returned.
		/// </summary>
		public static List<String> GetTextStyles(Database db)
		{
			List<String> cList = new List<string>();
			try
			{
				if (db == null)
					return cList;

				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					TextStyleTable st = tr.GetObject(db.TextStyleTableId, OpenMode.ForRead) as TextStyleTable;

					if (st == null)
						return cList;

					TextStyleTableRecord stRec;
					foreach (ObjectId pStyle in st)
					{
						stRec = (TextStyleTableRecord)(tr.GetObject(pStyle, OpenMode.ForRead));
						if (stRec != null)
							cList.Add(stRec.Name);
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetTextStyles");
			}

			return cList;
		}

		#endregion



		/// <summary>
		/// Writes tag → value pairs to one entity of a file and reports whether anything changed.
		/// Keys starting with FormulaCategoryBlockStart go to SetProperty first. For block
		/// references, keys starting with FormulaXData then go to SetXData, and the rest go to the
		/// attribute with that tag, its definition, or SetProperty. mapValues is updated with the
		/// text actually stored, so the caller sees normalised values.
		/// </summary>
		public static bool SetAttributes(string sFile, long lHandle, Dictionary<String, String> mapValues)
		{
			gc.DebugMsg("SetAttributes(" + sFile + ", " + lHandle.ToString() + ", " + mapValues.Count.ToString() + ")");
			DocumentLock lockDoc = null;
			Acad.Document acDocTarget = null;
			Database pDb = null;
			bool bRet = false;

			try
			{
				acDocTarget = acad.GetOpenedDocument(sFile);
				if (acDocTarget != null) pDb = acDocTarget.Database;
				else pDb = acad.GetDatabase(sFile, true);

				if (pDb == null)
				{
					gc.DebugMsg("SetAttributes !!!! pDb == null ");
					return false;
				}

				// A copy is iterated because mapValues itself is assigned inside the loops below,
				// and assigning to a dictionary while enumerating it throws.
				Dictionary<String, String> dictOriginal = new Dictionary<string, string>();
				foreach (KeyValuePair<String, String> kvp in mapValues)
					dictOriginal.Add(kvp.Key, kvp.Value);

				lockDoc = acad.GetDocumentLock(acDocTarget);

				using (Transaction pTran = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(pTran, pDb, lHandle, OpenMode.ForRead))
					{
						foreach (KeyValuePair<String, String> kvp in dictOriginal)
						{
							string strValue = kvp.Value;
							// Category keys are applied before the block-only branch, so they also
							// act on entities that are not block references.
							if (kvp.Key.StartsWith(acad.FormulaCategoryBlockStart))
							{
								if (SetProperty(pTran, pEnt, kvp.Key, ref strValue))
									bRet = true;
								mapValues[kvp.Key] = strValue;
							}

						}


						BlockReference pRef = pEnt as BlockReference;
						if (pRef != null)
						{
							List<AttributeReference> listAtt = GetAttributeReferences(pTran, pRef);
							List<AttributeDefinition> listAttDef = null;

							try
							{
								foreach (KeyValuePair<String, String> kvp in dictOriginal)
								{
									if (kvp.Key.StartsWith(acad.FormulaXData))
									{
										if (kvp.Key.Length > acad.FormulaXData.Length)
										{
											// The regapp name starts one character after the
											// prefix, skipping one separator: a key made of the
											// prefix, one separator character and MYAPP gives
											// MYAPP. A key equal to the prefix alone is logged and
											// ignored.
											string strRegap = kvp.Key.Substring(acad.FormulaXData.Length + 1);

											if (SetXData(pEnt, strRegap, kvp.Value))
												bRet = true;
										}
										else
											gc.DebugMsg(" EMPTY REGAP par.Key=" + kvp.Key + " is invalid ");
										continue;
									}

									// Lookup order per key: the attribute reference by tag, then
									// the block's attribute definition, then SetProperty for keys
									// such as layer, block name, scale or dynamic properties. The
									// definitions are loaded once, on the first miss.
									DBText attRef = FindAttributeReference(listAtt, kvp.Key);
									if (attRef == null)
									{
										gc.DebugMsg(" att " + kvp.Key + " not found ");
										if (listAttDef == null)
											listAttDef = GetAttributeDefinitions(pTran, pRef);
										attRef = FindAttributeDefinition(listAttDef, kvp.Key);
									}

									string strValue = kvp.Value;

									if (attRef == null)
									{
										gc.DebugMsg("SetAttributes - Tag:" + kvp.Key + " not found ");
										if (SetProperty(pTran, pRef, kvp.Key, ref strValue))
											bRet = true;
									}
									else if (SetAttributeText(attRef, ref strValue))
									{
										gc.DebugMsg(" OK att " + kvp.Key + "=" + attRef.TextString + " strValue=" + strValue);
										mapValues[kvp.Key] = strValue;
										bRet = true;
									}
									else
									{
										gc.DebugMsg(" !!! att " + kvp.Key + "=" + attRef.TextString + " strValue=" + strValue);
									}
								}
							}
							catch (System.Exception exTran)
							{
								gc.DebugError(exTran, "SetAttributes-InTrans ");
							}
							// Releases the wrappers opened in this transaction. attRef values
							// taken from these lists must not be used after this point.
							ClearList(listAttDef);
							ClearList(listAtt);
						}

						if (!bRet)
							gc.DebugMsg(" SetAttributes bRet=" + bRet.ToString());

						// Commit runs even when nothing changed. An exception in the attribute
						// loop is caught above, so changes made before it are still committed.
						pTran.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetAttributes");
			}

			if (lockDoc != null)
				lockDoc.Dispose();

			// Only drawings that are not open in the editor are flagged as changed here.
			if (bRet && acDocTarget == null)
				acad.ExtDwgChanged(pDb);
			if (bRet && acDocTarget != null)
				acad.UpdateScreen(acDocTarget);


			gc.DebugMsg(" SetAttributes END bRet=" + bRet.ToString());
			return bRet;
		}

		/// <summary>
		/// Single-tag counterpart of SetAttributes. An xdata key goes to SetXData; otherwise the
		/// attribute reference, then its definition, then SetProperty is tried, and sValue returns
		/// the stored text. With ZoomAfterEdit the drawing comes from GetDocument. Otherwise only
		/// an already opened document is used, and a drawing that is not open is edited as a
		/// database.
		/// </summary>
		public static bool SetAttribute(string sFile, long lHandle, string strTag, ref string sValue)
		{
			gc.DebugMsg("SetAttribute(" + sFile + "," + lHandle.ToString() + "," + strTag + "," + sValue + ")");
			DocumentLock lockDoc = null;
			Acad.Document acDocTarget = null;
			Database pDb = null;
			bool bRet = false;

			try
			{
				if (string.IsNullOrEmpty(strTag) || lHandle == 0)
					return false;

				if (Option.ZoomAfterEdit)
					acDocTarget = acad.GetDocument(sFile);
				else
					acDocTarget = acad.GetOpenedDocument(sFile);
				if (acDocTarget != null) pDb = acDocTarget.Database;
				else pDb = acad.GetDatabase(sFile, true);

				if (pDb == null)
				{
					gc.DebugMsg("SetAttribute pDb == null");
					return false;
				}

				lockDoc = acad.GetDocumentLock(acDocTarget);

				using (Transaction pTran = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(pTran, pDb, lHandle, OpenMode.ForRead))
					{
						if (strTag.StartsWith(acad.FormulaXData))
						{
							string strRegap = strTag.Substring(acad.FormulaXData.Length + 1);
							bRet = SetXData(pEnt, strRegap, sValue);
						}
						else
						{
							BlockReference pRef = pEnt as BlockReference;
							if (pRef != null)
							{
								AttributeReference attRef = GetAttributeReference(pTran, pRef, strTag);

								if (attRef == null)
								{
									AttributeDefinition attDef = GetAttributeDefinition(pTran, pRef, strTag);

									if (attDef == null)
									{
										if (SetProperty(pTran, pRef, strTag, ref sValue))
											bRet = true;
									}
									else if (SetAttributeText(attDef, ref sValue))
									{
										bRet = true;
									}

								}
								else if (SetAttributeText(attRef, ref sValue))
								{
									bRet = true;
								}
							}
						}

						pTran.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetAttribute");
			}

			if (lockDoc != null)
				lockDoc.Dispose();


			if (bRet && acDocTarget != null)
				acad.UpdateScreen(acDocTarget);

			// Unlike SetAttributes, the changed flag is raised for open documents as well as for
			// drawings edited as a database.
			if (bRet)
				acad.ExtDwgChanged(pDb);

			return bRet;
		}

		/// <summary>
		/// Re-applies definition geometry to the attribute references whose tags propEnt selects.
		/// Each is reset from its definition with the block transform and switched to BaseLeft,
		/// then its old text is written with the definition's justification so SetAttributeText
		/// recomputes position and alignment point. If the justification did not take, it is set
		/// again and the text is rewritten.
		/// </summary>
		public static bool ModifyPropByDef(Database pDb, long lHandle, PropEnt propEnt)
		{
			bool bRet = false;
			if (pDb == null || lHandle == 0)
			{
				gc.DebugMsg("ModifyProp NULL");
				return false;
			}

			try
			{
				using (Transaction tr = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(tr, pDb, lHandle, OpenMode.ForWrite))
					{
						if (pEnt == null)
						{
							// Returning here disposes the transaction without commit, so nothing
							// is changed for an unknown handle or an entity that is not a block
							// reference.
							su.MessageWarning(string.Format(gc.S("Invalid_entity_with_handle_1"), lHandle));
							return false;
						}

						BlockReference pRef = pEnt as BlockReference;
						if (pRef == null)
						{
							su.MessageWarning(gc.S("Invalid_entity_type_BlockReference_expected"));
							return false;
						}

						if (pRef != null)
						{
							List<AttributeReference> listAtts = GetAttributeReferences(tr, pRef);
							List<AttributeDefinition> listADefs = GetAttributeDefinitions(tr, pRef);
							Matrix3d m = pRef.BlockTransform;

							for (int i = 0; i < listAtts.Count; i++)
							{
								AttributeReference pAR = listAtts[i];

								if (pAR == null) continue;
								if (!propEnt.ExistsAttribute(pAR.Tag)) continue;

								AttributeDefinition pAD = FindAttributeDefinition(listADefs, pAR.Tag);
								if (pAD == null) continue;

								if (acad.UpgradeOpen(pAR))
								{
									string strOldText = CAttrib.GetText(pAR);
									AttachmentPoint oldJust = pAD.Justify;

									// SetAttributeFromBlock reapplies the definition's properties
									// through the block transform. The text saved just before is
									// written back afterwards, which is what keeps the current
									// value.
									pAR.SetAttributeFromBlock(pAD, m);
									pAR.Justify = AttachmentPoint.BaseLeft;
									SetAttributeText(pAR, ref strOldText, oldJust);

									if (oldJust != pAR.Justify)
									{
										pAR.Justify = oldJust;
										SetAttributeText(pAR, ref strOldText);
									}
								}
							}
							ClearList(listAtts);
							ClearList(listADefs);
						}
						tr.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "ModifyPropDef");
			}

			return bRet;
		}

		/// <summary>
		/// Vrati priblizny rozmer textu
		/// </summary>
		/// <param name="text"></param>
		public static Extents2d GetExtents(DBText text)
		{
			// Returns an approximate box, not measured text extents. For a text of height h it is
			// (0,0)–(10h,h), so height 2.5 gives 25 × 2.5 whatever the string says. A null text, a
			// missing database, a missing style record or an exception gives an empty Extents2d.
			Extents2d ext2d = new Extents2d();

			if (text == null || text.Database == null)
			{
				gc.DebugMsg("GetExtents text.Database");
				return ext2d;
			}

			try
			{
				// Need to get the text style id, to get the style
				ObjectId styleId = text.TextStyleId;
				if (!styleId.IsValid)
				{
					gc.DebugMsg(" !styleId.IsValid");
					// An invalid style id falls back to the database's current text style.
					styleId = text.Database.Textstyle;
				}
				using (Transaction tran = text.Database.TransactionManager.StartTransaction())
				{
					// Open the text style record for reading
					TextStyleTableRecord styleTblRec = tran.GetObject(styleId, OpenMode.ForRead) as TextStyleTableRecord;
					if (styleTblRec == null) return ext2d;

					// Create a text style object for using extents
					double oblique = text.Oblique;
					double width = 1.0;

					TextStyle style = new TextStyle(styleTblRec.FileName, styleTblRec.BigFontFileName,
						text.Height, text.WidthFactor, oblique, width,
						false, false, false, false, false, styleTblRec.Name);

					var strecord = style.LoadStyleRec;

					ext2d = new Extents2d(0, 0, text.Height * 10, text.Height);
				}

			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "GetExtents");
			}
			return ext2d;
		}


		/// <summary>
		/// Writes strText into an attribute or definition, keeping its current justification.
		/// Returns false for a null object or when dm.IsValueVar(strText) is true, and true at once
		/// when CAttrib.GetText already equals the text. For an AttributeDefinition, the change is
		/// also reported to dbUtil.ChangedField with the owner's handle, the tag, and the old and
		/// new text.
		/// </summary>
		public static bool SetAttributeText(DBText att, ref string strText)
		{
			if (att == null) return false;
			if (dm.IsValueVar(strText)) return false;
			if (CAttrib.GetText(att) == strText) return true;
			string strOld = att.TextString;
			bool bRet = SetAttributeText(att, ref strText, att.Justify);
			AttributeDefinition attDef = att as AttributeDefinition;
			if (attDef != null && attDef.Database != null)
				dbUtil.ChangedField(acad.GetFileName(attDef.Database), acad.ObjectId2Handle(att.OwnerId), attDef.Tag, strOld, strText);

			return bRet;
		}

		/// <summary>
		/// Writes the text, applies justify and repositions the text so it stays anchored. strText
		/// is replaced by the text read back after writing. Since GetExtents makes every width 10 ×
		/// height, repositioning is triggered by a justification change or a width change above
		/// 0.01. Returns false only when the object cannot be opened for write; exceptions are
		/// logged and still return true.
		/// </summary>
		public static bool SetAttributeText(DBText attRef, ref string strText, AttachmentPoint justify)
		{
			if (!acad.UpgradeOpen(attRef))
			{
				gc.DebugMsg("SetAttributeText !acad.UpgradeOpen");
				return false;
			}
			try
			{
				bool bText = false;
				bool bPosition = false;

				double dOldH = attRef.Height;
				Extents2d extOrig = GetExtents(attRef);
				Extents2d ext = extOrig;
				Point3d ptAlign = attRef.AlignmentPoint;
				Point3d ptPos = attRef.Position;
				double extX = Math.Abs(extOrig.MaxPoint.X - extOrig.MinPoint.X);
				double extY = Math.Abs(extOrig.MaxPoint.Y - extOrig.MinPoint.Y);
				// Empty text counts as zero width. The first non-empty write therefore differs by
				// more than 0.01 whenever the height exceeds 0.001, and is repositioned.
				if (attRef.TextString.Length == 0) extX = 0;

				if (CAttrib.GetText(attRef) != strText)
				{
					bText = true;
					attRef.TextString = strText;
					strText = CAttrib.GetText(attRef);
				}

				AttachmentPoint oldJust = attRef.Justify;
				TextHorizontalMode oldHorMode = attRef.HorizontalMode;
				TextVerticalMode oldVrtMode = attRef.VerticalMode;


				TextHorizontalMode horMode = oldHorMode;
				TextVerticalMode vrtMode = oldVrtMode;

				// The justification is switched first, so the mode properties read afterwards
				// belong to the new anchor. horMode and vrtMode keep the modes from before the
				// switch and drive the choices below.
				bPosition = (attRef.Justify != justify);
				if (bPosition)
				{
					attRef.Justify = justify;

					horMode = oldHorMode;
					vrtMode = oldVrtMode;
					oldHorMode = attRef.HorizontalMode;
					oldVrtMode = attRef.VerticalMode;
				}

				double dHeightX = extX;
				double dHeightY = extY;

				if (bPosition || bText)
				{
					ext = GetExtents(attRef);
					dHeightX = Math.Abs(ext.MaxPoint.X - ext.MinPoint.X);
					dHeightY = Math.Abs(ext.MaxPoint.Y - ext.MinPoint.Y);
					if (attRef.TextString.Length == 0) dHeightX = 0;

					double dMin = 0.01;
					if (!bPosition) bPosition = Math.Abs(dHeightX - extX) > dMin;
				}

				if (!bPosition)
				{
					gc.DebugMsg(" => without Justification ");
					return true;
				}

				// A zero width or height would make VecX or VecY zero, and VecYCar divides by the
				// length of VecY, so in that case the text is left where it is.
				if (dHeightX == 0 || dHeightY == 0)
				{
					gc.DebugMsg("SetAttributeText dExtX == 0 || dExtY == 0");
					return true;
				}

				#region VYPOCET

				// For text that was left and baseline justified, the current position serves as
				// the anchor instead of the alignment point.
				if ((horMode == TextHorizontalMode.TextLeft && vrtMode == TextVerticalMode.TextBase)
					|| oldJust == AttachmentPoint.BaseLeft)
				{
					ptAlign = ptPos;
				}

				Point3d p1 = ptAlign;
				Point3d p2 = ptPos;

				double angle = attRef.Rotation;
				AttachmentPoint attachment = attRef.Justify;
				if (attachment != justify)
				{
					gc.DebugMsg(string.Format("justify {0} != {1 } !!!! ", justify, attachment));
					attRef.Justify = justify;
					if (attRef.Justify != justify)
					{
						gc.DebugMsg(string.Format("SVINA justify {0} != {1 } !!!! ", justify, attRef.Justify));
					}
					attachment = attRef.Justify;
				}
				// VecX runs along the text direction with the box width, and VecY runs
				// perpendicular to it with the box height. VecYCar is VecY scaled to one third of
				// the original height. Rotation 0 and height 2.5 give VecX (25,0,0), VecY
				// (0,2.5,0) and VecYCar (0,0.8333,0).
				Vector3d VecX = new Vector3d(dHeightX * Math.Cos(angle), dHeightX * Math.Sin(angle), 0);
				Vector3d VecY = new Vector3d(-dHeightY * Math.Sin(angle), dHeightY * Math.Cos(angle), 0);
				Vector3d VecYCar = VecY / VecY.Length * (dOldH / 3);

				// The position is derived from the anchor by subtracting parts of the box.
				// TopRight with anchor (100,50) and the vectors above gives (100,50) − (0,2.5) −
				// (25,0) = (75,47.5). The bottom justifications add VecYCar instead of subtracting
				// height.
				p2 = ptAlign;
				if (attachment == AttachmentPoint.TopLeft) { p2 -= VecY; }
				else if (attachment == AttachmentPoint.TopCenter) { p2 -= VecY; p2 -= VecX / 2; }
				else if (attachment == AttachmentPoint.TopRight) { p2 -= VecY; p2 -= VecX; }
				else if (attachment == AttachmentPoint.MiddleLeft) { p2 -= VecY / 2; }
				else if (attachment == AttachmentPoint.MiddleCenter || attachment == AttachmentPoint.BaseMid || attachment == AttachmentPoint.BottomMid
					|| attachment == AttachmentPoint.MiddleMid || attachment == AttachmentPoint.TopMid)
				{
					// The BaseMid, BottomMid, MiddleMid and TopMid variants are switched to
					// MiddleCenter and positioned as MiddleCenter.
					if (attachment != AttachmentPoint.MiddleCenter) attRef.Justify = AttachmentPoint.MiddleCenter;
					p2 -= VecY / 2; p2 -= VecX / 2;
				}
				else if (attachment == AttachmentPoint.MiddleRight) { p2 -= VecY / 2; p2 -= VecX; }
				else if (attachment == AttachmentPoint.BottomLeft) { p2 += VecYCar; }
				else if (attachment == AttachmentPoint.BottomCenter) { p2 += VecYCar; p2 -= VecX / 2; }
				else if (attachment == AttachmentPoint.BottomRight) { p2 += VecYCar; p2 -= VecX; }
				else if (attachment == AttachmentPoint.BaseCenter) { p2 -= VecX / 2; }
				else if (attachment == AttachmentPoint.BaseRight) { p2 -= VecX; }
				else if (attachment != AttachmentPoint.BaseLeft && (
					attachment == AttachmentPoint.BaseAlign || attachment == AttachmentPoint.BottomAlign || attachment == AttachmentPoint.MiddleAlign || attachment == AttachmentPoint.TopAlign
				|| attachment == AttachmentPoint.BaseFit || attachment == AttachmentPoint.BottomFit || attachment == AttachmentPoint.MiddleFit || attachment == AttachmentPoint.TopFit
				|| horMode == TextHorizontalMode.TextAlign || horMode == TextHorizontalMode.TextFit
					))
				{
					// Align and Fit text becomes BaseFit or BaseAlign. If the justification did
					// not change, both original points are kept. Otherwise the text starts at the
					// old position and the second point lies one box width along VecX.
					if (horMode == TextHorizontalMode.TextFit)
						attRef.Justify = AttachmentPoint.BaseFit;
					else
						attRef.Justify = AttachmentPoint.BaseAlign;

					if (oldJust == attachment)
					{
						p2 = ptPos;
						p1 = ptAlign;

					}
					else
					{
						p2 = ptPos;
						p1 = p2;
						p1 += VecX;
					}

				}


				#endregion


				attRef.Position = p2;

				// The alignment point is written only for justifications other than BaseLeft; for
				// BaseLeft the position alone places the text.
				if (attRef.Justify != AttachmentPoint.BaseLeft)
					attRef.AlignmentPoint = p1;

			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "SetAttributeText");
			}
			return true;
		}

		/// <summary>
		/// Applies every PropEnt whose attribute filter accepts this tag, in list order, so a later
		/// entry overrides an earlier one for the same property. Text and justification go through
		/// SetAttributeText so the position is recomputed, and a justification change alone
		/// rewrites the current text. Returns false only for null input or when the attribute
		/// cannot be opened for write.
		/// </summary>
		public static bool SetAttributeProperties(AttributeReference attRef, List<PropEnt> propEnts)
		{
			if (attRef == null || propEnts == null) return false;
			if (!acad.UpgradeOpen(attRef)) return false;

			try
			{
				gc.DebugMsg("SetAttributeProperties " + attRef.Tag);

				foreach (PropEnt propEnt in propEnts)
				{

					if (propEnt.ExistsAttribute(attRef.Tag))
					{
						if (propEnt.IsLayer)
							if (attRef.Database != null)
								SetLayer(attRef, propEnt.Layer, null);

						if (propEnt.IsColor)
						{
							gc.DebugMsg("tag=" + attRef.Tag
								+ " old color=" + PropEnt.ColorToString(attRef.Color)
								+ " ci=" + attRef.ColorIndex.ToString()
								+ " new color=" + PropEnt.ColorToString(propEnt.Color)
								+ " pe=" + propEnt.ColorIndex.ToString());
							// ColorIndex is set and then overwritten by the full Color, so the
							// Color value decides the final color.
							attRef.ColorIndex = propEnt.ColorIndex;
							attRef.Color = propEnt.Color;
						}

						if (propEnt.IsVisible)
							attRef.Visible = propEnt.Visible;

						if (propEnt.IsMirrorX)
							attRef.IsMirroredInX = propEnt.MiroredInX;

						if (propEnt.IsMirrorY)
							attRef.IsMirroredInY = propEnt.MiroredInY;

						if (propEnt.IsOblique)
							attRef.Oblique = propEnt.Oblique;

						if (propEnt.IsRotation)
							attRef.Rotation = propEnt.Rotation;

						if (propEnt.IsTextHeight)
							attRef.Height = propEnt.TextHeight;

						if (propEnt.IsTextStyle)
							attRef.TextStyleId = acadUtil.GetTextStyleId(attRef.Database, propEnt.TextStyle);

						if (propEnt.IsThickness)
							attRef.Thickness = propEnt.Thickness;

						if (propEnt.IsWidthFactor)
							attRef.WidthFactor = propEnt.WidthFactor;

						bool bChange = propEnt.IsTextString;
						string strText = CAttrib.GetText(attRef);
						AttachmentPoint ap = attRef.Justify;
						if (bChange)
							strText = propEnt.TextString;
						if (propEnt.IsJustify)
						{
							ap = propEnt.Justify;
							bChange = true;
						}

						if (bChange)
							acadUtil.SetAttributeText(attRef, ref strText, ap);

						// Flags the attribute for redraw after the property changes above.
						attRef.RecordGraphicsModified(true);
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "SetAttributeProperties");
			}
			return true;
		}
		#endregion


		#region MODIFY

		/// <summary>
		/// Changes one entity and its attributes from a list of PropEnt. The first entry drives
		/// block-level changes when its ModifyBlock flag is set. Attributes are processed when the
		/// list has more than one entry or the first has ModifyAttribute, each through
		/// SetAttributeProperties with the whole list. An empty list, a null database or a zero
		/// handle returns false before anything is opened.
		/// </summary>
		public static bool ModifyProp(Database pDb, long lHandle, List<PropEnt> propEnts)
		{
			bool bRet = false;
			if (pDb == null || lHandle == 0 || propEnts.Count == 0)
			{
				gc.DebugMsg("ModifyProp NULL");
				return false;
			}

			try
			{
				bool bEnt = false;
				bool bAtt = true;
				PropEnt propEnt0 = propEnts[0];

				bEnt = propEnt0.ModifyBlock;
				bAtt = propEnts.Count > 1 || propEnt0.ModifyAttribute;


				using (Transaction tr = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(tr, pDb, lHandle, OpenMode.ForWrite))
					{

						if (pEnt == null)
						{
							su.MessageWarning(string.Format(gc.S("Invalid_entity_with_handle_1"), lHandle));
							return false;
						}

						BlockReference pRef = pEnt as BlockReference;

						if (bEnt)
						{
							// The position is set here and again below for block references; layer
							// and color are set for any entity type.
							if (propEnt0.IsPointLocation && pRef != null)
								pRef.Position = propEnt0.PointLocation;

							if (propEnt0.IsLayer)
								acadUtil.SetLayer(pEnt, propEnt0.Layer);

							if (propEnt0.IsColor)
							{
								pEnt.ColorIndex = propEnt0.ColorIndex;
								pEnt.Color = propEnt0.Color;
							}
						}

						// Returning here disposes the transaction without commit, so the layer and
						// color changes just made to an entity that is not a block reference are
						// rolled back.
						if (pRef == null)
						{
							su.MessageWarning(gc.S("Invalid_entity_type_BlockReference_expected"));
							return false;
						}

						if (pRef != null && bEnt)
						{
							if (propEnt0.IsRotation)
								pRef.Rotation = propEnt0.Rotation;

							if (propEnt0.IsPointLocation)
								pRef.Position = propEnt0.PointLocation;

							if (propEnt0.IsVisible)
								pRef.Visible = propEnt0.Visible;

							if (propEnt0.IsScale)
								pRef.ScaleFactors = propEnt0.Scale;
						}

						if (pRef != null && bAtt)
						{
							List<AttributeReference> listAtts = GetAttributeReferences(tr, pRef);
							foreach (AttributeReference pAR in listAtts)
							{
								SetAttributeProperties(pAR, propEnts);
							}
							ClearList(listAtts);
						}
						tr.Commit();
					}
				}


			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "ModifyProp");
			}

			return bRet;
		}

		/// <summary>
		/// Runs ModifyPropByDef or ModifyProp, chosen by propEnts[0].ModifyByDef, on every handle
		/// of every file row, locking each open document around its handles. A drawing that is not
		/// open is flagged as changed before it is edited. Returns false only when an exception
		/// escapes; per-entity results are not collected.
		/// </summary>
		public static bool ModifyProperties(CDmRowsObject pRows, List<PropEnt> propEnts)
		{
			Cursor dmCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			bool bRet = true;

			try
			{
				Acad.Document acDocTarget = null;
				Database pDb = null;
				DocumentLock lockDoc = null;

				foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
				{
					acDocTarget = acad.GetOpenedDocument(rowMulti.File);
					lockDoc = null;
					if (acDocTarget != null) pDb = acDocTarget.Database;
					else
					{
						pDb = acad.GetDatabase(rowMulti.File, true);
						acad.ExtDwgChanged(pDb);
					}

					if (pDb == null)
					{
						gc.DebugMsg("pDb == null");
						continue;
					}

					lockDoc = acad.GetDocumentLock(acDocTarget);

					foreach (long lHandle in rowMulti.Handles)
					{
						if (propEnts[0].ModifyByDef)
							ModifyPropByDef(pDb, lHandle, propEnts[0]);
						else
							ModifyProp(pDb, lHandle, propEnts);
					}

					if (lockDoc != null)
						lockDoc.Dispose();

					// Called for every processed file, including drawings that are not open, where
					// acDocTarget is null.
					acad.UpdateScreen(acDocTarget);
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "MarksCreate");
				bRet = false;
			}

			Cursor.Current = dmCursor;
			return bRet;
		}
		#endregion MODIFY


		#region BLOCK-MARK

		/// <summary>
		/// Smaže markery bloku
		/// </summary>
		/// <param name="pDb"></param>
		/// <param name="lHandle"></param>
		/// <returns></returns>
		public static bool MarkErase(Database pDb, long lHandle)
		{
			// Erases, in one transaction, every object in any layout whose block-mark xdata points
			// to lHandle. With no marks, nothing is opened and true is returned. An exception
			// stops the erasing, but erasures done before it are still committed.
			List<ObjectId> listIDs = acadUtil.GetBlockMarks(pDb, lHandle);
			if (listIDs.Count == 0)
				return true;

			using (Transaction tr = pDb.TransactionManager.StartTransaction())
			{
				try
				{
					foreach (ObjectId objId in listIDs)
					{
						using (DBObject pObj = tr.GetObject(objId, OpenMode.ForWrite, false, true))
						{
							if (pObj == null)
								continue;
							pObj.Erase();
						}
					}
				}
				catch (System.Exception ex)
				{
					gc.DebugError(ex, "MarkErase");
				}
				tr.Commit();
			}

			return true;
		}

		/// <summary>
		/// Vytvori marker bloku
		/// </summary>
		/// <param name="pDb"></param>
		/// <param name="lHandle"></param>
		/// <returns></returns>
		public static bool MarkCreate(Database pDb, long lHandle, BlockMarkForm dlgBlockMark)
		{
			// Draws a closed marker polyline around one block reference, in the block's own space,
			// and tags it with the block's handle. Old marks are erased first unless the dialog
			// keeps them. Returns false for a null database, a zero handle, an unknown handle, or
			// an entity that is not a block reference.
			gc.DebugMsg("MarkCreate START");
			bool bRet = false;
			if (pDb == null || lHandle == 0)
			{
				gc.DebugMsg("MarkCreate NULL");
				return false;
			}

			try
			{
				if (!dlgBlockMark.KeepOldMarks)
				{
					acadUtil.MarkErase(pDb, lHandle);
				}

				using (Transaction tr = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(tr, pDb, lHandle, OpenMode.ForRead))
					{
						if (pEnt == null)
						{
							su.MessageWarning(string.Format(gc.S("Invalid_entity_with_handle_1"), lHandle));
							return false;
						}
						Point3d min = Point3d.Origin;
						Point3d max = Point3d.Origin;
						Point3d pointPos = Point3d.Origin;
						Point3d pointPosOrig = Point3d.Origin;
						Extents3d ext;
						Vector3d normal = Vector3d.ZAxis;
						ObjectId idBlock = pEnt.OwnerId;
						double rot = 0;
						double dim = dlgBlockMark.Dimension;

						BlockReference pRef = pEnt as BlockReference;
						if (pRef == null)
						{
							su.MessageWarning(gc.S("Invalid_entity_type_BlockReference_expected"));
							return false;
						}

						if (pRef != null)
						{
							normal = pRef.Normal;
							pointPos = pRef.Position;
							pointPosOrig = pRef.Position;
						}

						// For extents-based marks, the block is temporarily rotated by minus its
						// rotation about its insertion point, so its extents form a tight box in
						// the block's own frame. EntityType 1 skips this because rot is forced to
						// 0.
						if (!dlgBlockMark.AroundInsertPoint)
						{
							if (pRef != null)
							{
								rot = pRef.Rotation;
							}

							if (dlgBlockMark.EntityType == 1)
							{
								rot = 0;
							}

							if (rot != 0)
							{
								if (acad.UpgradeOpen(pEnt))
								{
									Matrix3d rotMat = Matrix3d.Rotation(-rot, normal, pointPos);
									pEnt.TransformBy(rotMat);
								}
							}


							ext = acadUtil.GetExtension(pEnt);
							Point3d ptCenter = new Point3d((ext.MinPoint[0] + ext.MaxPoint[0]) / 2, (ext.MinPoint[1] + ext.MaxPoint[1]) / 2, (ext.MinPoint[2] + ext.MaxPoint[2]) / 2);
							// Extents are grown by 5% about their centre, so x from 0 to 10
							// becomes −0.25 to 10.25.
							Matrix3d mat = Matrix3d.Scaling(1.05, ptCenter);
							ext.TransformBy(mat);
							min = ext.MinPoint;
							max = ext.MaxPoint;
						}

						// A mark around the insertion point, or degenerate extents where min
						// equals max, uses a square of side Dimension centred on the insertion
						// point at z = 0. Dimension 4 at (10,20) gives (8,18)–(12,22).
						if (dlgBlockMark.AroundInsertPoint || min == max)
						{
							min = new Point3d(pointPosOrig[0] - dim / 2, pointPosOrig[1] - dim / 2, 0);
							max = new Point3d(pointPosOrig[0] + dim / 2, pointPosOrig[1] + dim / 2, 0);
						}

						BlockTableRecord btr = (BlockTableRecord)tr.GetObject(idBlock, OpenMode.ForWrite);

						double th = dlgBlockMark.Thickness;
						// A thickness of 0 is replaced by −1, and that same value is used for both
						// vertex widths and the polyline thickness.
						if (th == 0)
						{
							th = -1;
						}
						gc.DebugMsg(string.Format("Thickness={0} dThick={1} EntityType={2}", dlgBlockMark.Thickness, th, dlgBlockMark.EntityType));

						Polyline pline;
						// For EntityType 1, two vertices at opposite box corners, each with bulge
						// 1, form two half circles, so the closed polyline is a circle whose
						// diameter is the box diagonal. Other types give an axis-aligned rectangle
						// through the four corners.
						if (dlgBlockMark.EntityType == 1)
						{
							pline = new Polyline(2);
							pline.AddVertexAt(0, new Point2d(min[0], min[1]), 1, th, th);
							pline.AddVertexAt(1, new Point2d(max[0], max[1]), 1, th, th);
						}
						else
						{
							pline = new Polyline(4);
							pline.AddVertexAt(0, new Point2d(min.X, min.Y), 0, th, th);
							pline.AddVertexAt(1, new Point2d(max.X, min.Y), 0, th, th);
							pline.AddVertexAt(2, new Point2d(max.X, max.Y), 0, th, th);
							pline.AddVertexAt(3, new Point2d(min.X, max.Y), 0, th, th);
						}

						pline.Thickness = th;
						pline.Normal = normal;
						pline.Closed = true;

						if (btr != null)
						{
							btr.AppendEntity(pline);
							tr.AddNewlyCreatedDBObject(pline, true);
						}

						// The block is rotated back and its exact insertion point restored. The
						// rectangle gets the same rotation so it lines up with the block again.
						if (dlgBlockMark.EntityType != 1)
							if (!dlgBlockMark.AroundInsertPoint)
							{
								if (rot != 0)
								{
									Matrix3d rotMat = Matrix3d.Rotation(rot, normal, pointPos);
									if (acad.UpgradeOpen(pEnt))
									{
										pEnt.TransformBy(rotMat);
										if (pRef != null)
											pRef.Position = pointPosOrig;
									}

									if (acad.UpgradeOpen(pline))
										pline.TransformBy(rotMat);
								}
							}

						acadUtil.SetLayer(pline, dlgBlockMark.Layer);
						pline.ColorIndex = dlgBlockMark.ColorIndex;
						if (dlgBlockMark.Color != null)
							pline.Color = dlgBlockMark.Color;

						// The marker stores the block's handle under the block-mark regapp. This
						// is how GetBlockMarks finds it for MarkErase, in every layout.
						SetXDataHandle(pline, dm.REGAPP_BLOCK_MARK, lHandle);

						tr.Commit();
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "MarkCreate");
			}

			return bRet;
		}

		/// <summary>
		/// Asks for the mark settings once, then runs MarkCreate for every handle of every file row
		/// with the same dialog. An empty selection or a cancelled dialog returns false. Drawings
		/// that are not open are flagged as changed before editing; open ones are locked while
		/// their marks are made.
		/// </summary>
		public static bool MarksCreate(CDmRowsObject pRows)
		{
			try
			{
				if (pRows == null || pRows.Rows.Count == 0)
					return false;

				// The whole run, not just the dialog, happens inside the MyCultureOverride scope.
				using (new MyCultureOverride())
				{
					BlockMarkForm dlgBlockMark = new BlockMarkForm(pRows);
					if (dlgBlockMark.ShowDialog() != DialogResult.OK)
						return false;

					Cursor dmCursor = Cursor.Current;
					Cursor.Current = Cursors.WaitCursor;

					Acad.Document acDocTarget = null;
					Database pDb = null;
					DocumentLock lockDoc = null;

					foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
					{
						acDocTarget = acad.GetOpenedDocument(rowMulti.File);
						lockDoc = null;
						if (acDocTarget != null) pDb = acDocTarget.Database;
						else
						{
							pDb = acad.GetDatabase(rowMulti.File, true);
							acad.ExtDwgChanged(pDb);
						}

						if (pDb == null)
						{
							gc.DebugMsg("MarksCreate pDb == null");
							continue;
						}

						lockDoc = acad.GetDocumentLock(acDocTarget);

						foreach (long lHandle in rowMulti.Handles)
							MarkCreate(pDb, lHandle, dlgBlockMark);

						if (lockDoc != null)
							lockDoc.Dispose();

						acad.UpdateScreen(acDocTarget);
					}

					Cursor.Current = dmCursor;
				}
				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "MarksCreate");
			}
			return false;
		}

		/// <summary>
		/// Removes the block marks of every handle of every file row through MarkErase. Unlike
		/// MarksCreate, it does not flag drawings that are not open as changed.
		/// </summary>
		public static bool MarksRemove(CDmRowsObject pRows)
		{
			try
			{
				if (pRows == null || pRows.Rows.Count == 0)
					return false;

				Acad.Document acDocTarget = null;
				Database pDb = null;
				DocumentLock lockDoc = null;

				foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
				{
					acDocTarget = acad.GetOpenedDocument(rowMulti.File);
					lockDoc = null;
					if (acDocTarget != null) pDb = acDocTarget.Database;
					else pDb = acad.GetDatabase(rowMulti.File, true);

					if (pDb == null)
					{
						gc.DebugMsg("pDb == null");
						continue;
					}

					lockDoc = acad.GetDocumentLock(acDocTarget);

					foreach (long lHandle in rowMulti.Handles)
						MarkErase(pDb, lHandle);

					if (lockDoc != null)
						lockDoc.Dispose();

					acad.UpdateScreen(acDocTarget);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "MarksRemove");
			}
			return false;
		}
		#endregion BLOCK-MARK


		#region SELECTION

		/// <summary>
		/// Selects the given handles in each drawing's editor by sending a _SELECT command with one
		/// handent expression per handle. Handles are written as lowercase hex, so 419 and 420 give
		/// (handent "1a3") (handent "1a4"). The trailing spaces end the object prompt. Files
		/// without an editor are skipped, and the command is queued, so selection happens after
		/// this returns.
		/// </summary>
		public static bool Select(CDmRowsObject pRows)
		{
			try
			{
				gc.DebugMsg("DWG-Select 1");
				if (pRows == null || pRows.Rows.Count == 0)
					return false;

				Acad.Document doc = null;
				Editor ed = null;

				foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
				{
					if (Option.ZoomAfterEdit)
						doc = acad.GetDocument(rowMulti.File);
					else
						doc = acad.GetOpenedDocument(rowMulti.File);

					ed = null;
					if (doc != null)
						ed = doc.Editor;

					if (ed == null)
					{
						gc.DebugMsg("ed == null");
						continue;
					}

					string sHandles = "";
					foreach (long lHandle in rowMulti.Handles)
					{
						if (sHandles.Length > 0)
							sHandles += " ";
						sHandles += string.Format("(handent \"{0:x}\")", lHandle);
					}

					gc.DebugMsg(" Handle =  '" + sHandles + "'");
					doc.SendStringToExecute("_SELECT " + sHandles + "  ", false, false, true);
				}
				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "Select");
			}
			return false;
		}

		/// <summary>
		/// Returns null instead of throwing when there is no active document.
		/// </summary>
		public static Editor GetEditor()
		{
			try
			{
				return BrxApp.DocumentManager.MdiActiveDocument.Editor;
			}
			catch
			{
			}
			return null;
		}

		/// <summary>
		/// Prompts for a selection filtered to INSERT entities, that is block references, and
		/// returns their handle values. A cancel, a missing editor or an error gives an empty list.
		/// </summary>
		public static List<long> GetSelectedObjects()
		{
			List<long> cRet = new List<long>();
			Editor ed = GetEditor();
			if (ed == null)
				return cRet;

			try
			{
				PromptSelectionOptions pso = new PromptSelectionOptions();
				pso.MessageForAdding = "Select entities: ";
				SelectionFilter filter = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") });
				PromptSelectionResult psr = ed.GetSelection(pso, filter);
				if (psr.Status != PromptStatus.OK)
					return cRet;

				if (psr.Value != null)
				{
					for (int i = 0; i < psr.Value.Count; i++)
						cRet.Add(psr.Value[i].ObjectId.Handle.Value);
				}
			}
			catch
			{
			}

			return cRet;
		}

		/// <summary>
		/// Writes every selectable object of the active drawing to the command line with its handle
		/// and type name. GetEditor is used without a null check, so an active document is
		/// required.
		/// </summary>
		public static void SelectAll()
		{
			PromptSelectionResult psr = GetEditor().SelectAll();
			if (psr.Value != null)
			{
				GetEditor().WriteMessage("Object count = " + psr.Value.Count.ToString() + "\n");
				using (Transaction tr = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
				{
					for (int i = 0; i < psr.Value.Count; i++)
					{
						string sHandle = psr.Value[i].ObjectId.Handle.ToString();
						// The type name is the object's ToString with one namespace prefix
						// removed.
						string sType = tr.GetObject(psr.Value[i].ObjectId, OpenMode.ForRead).ToString().Replace("Autodesk.AutoCAD.DatabaseServices.", "");
						GetEditor().WriteMessage("Object Handle = " + sHandle + "    Object type = " + sType + "\n");
					}
					tr.Commit();
				}
			}
			else
			{
				GetEditor().WriteMessage("No objects found");
			}
		}

		/// <summary>
		/// Writes grid values back into drawings. For each grid row with a non-zero handle, each
		/// visible column gives a tag from dm.Column2TagName and a value, and SetAttributes writes
		/// them. Keys compare without case, and the first column wins when two map to the same tag.
		/// ExtDwgClear runs at the end, also after an exception.
		/// </summary>
		public static bool WriteToDwg(CDmRowsObject pRows)
		{
			if (pRows == null)
			{
				gc.DebugMsg("WriteToDwg pRows == null ");
				return false;
			}

			gc.DebugMsg("WriteToDwg");
			gc.LNDM();
			gc.ProgressCreate(gc.DmForm);
			gc.Progress.TotalFiles = pRows.Rows.Count;
			bool bRet = false;

			try
			{
				Dictionary<string, string> mapValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

				foreach (CDmRowObjectMulti rowMulti in pRows.Rows)
				{
					gc.Progress.CurrentFile++;
					gc.Progress.Label2 = rowMulti.File;
					gc.Progress.Label3 = gc.S("file_opening");

					int iCounter = 0;
					int iCurrentCount = rowMulti.GridRows.Count;
					gc.DebugMsg("FILE " + rowMulti.File + " iCurrentCount=" + iCurrentCount.ToString());

					foreach (DataGridViewRow row in rowMulti.GridRows)
					{
						iCounter++;
						long lHandle = su.String2Long(dm.GetCellValue(row, dbUtil.DmColumnHandle));
						if (lHandle == 0)
							continue;

						mapValues.Clear();
						foreach (DataGridViewColumn col in pRows.Columns)
						{
							if (!col.Visible)
								continue;

							string strTag = dm.Column2TagName(col);
							if (!mapValues.ContainsKey(strTag))
								mapValues.Add(strTag, dm.GetCellValue(row, col.Name));
						}

						SetAttributes(rowMulti.File, lHandle, mapValues);
						gc.Progress.Label3 = gc.S("attribute_values_writting");
						// Integer arithmetic: row 3 of 4 gives 50 + 150 / 4 = 87. A file with no
						// grid rows never reaches this line, so iCurrentCount is never zero here.
						gc.Progress.PercInCurrentFile = 50 + 50 * iCounter / iCurrentCount;
					}
				}
				bRet = true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "WriteToDwg");
			}

			gc.ProgressDestroy();
			acad.ExtDwgClear();
			return bRet;
		}

		#endregion SELECTION


		#region ZOOMs

		/// <summary>
		/// GeometricExtents can throw for some entities; the failure is logged and an empty
		/// Extents3d is returned.
		/// </summary>
		public static Extents3d GetExtension(Entity pEnt)
		{
			try
			{
				return pEnt.GeometricExtents;
			}
			catch (System.Exception ex)
			{
				gc.DebugMsg("GetExtension ERROR: " + ex.Message);
			}
			return new Extents3d();
		}

		/// <summary>
		/// Zooms the editor to the entities of one file row. For an xref row, the ZoomXref option
		/// picks the target: 0 the master, 1 the xref file, 2 asks (Yes for master, No for xref,
		/// Cancel aborts). For the master, entities are read from the xref database and their
		/// points converted with the scale and insertion point from GetXrefIP. The box comes from
		/// insertion points or extents, depending on ZoomInsertPoint.
		/// </summary>
		public static Boolean Zoom(CDmRowObjectMulti multiRow)
		{
			gc.DebugMsg("acadUtil Zoom");
			try
			{


				if (multiRow == null)
					return false;

				String strFile = multiRow.File;

				int iTarget = -1;
				if (acad.IsXrefPath(multiRow.File))
				{
					iTarget = Option.GetGridInt("ZoomXref");
					if (iTarget == 2)
					{

						DialogResult ret = su.YesNoCancel(gc.DmForm, gc.S("Zoom_to_Master_or_Xref"));
						if (ret == DialogResult.Yes)
							iTarget = 0;
						else if (ret == DialogResult.No)
							iTarget = 1;
						else
							return false;
					}


					if (iTarget == 1)
						strFile = acad.GetValidPathXref(multiRow.File);
					else
						strFile = acad.GetValidPathMaster(multiRow.File);
				}


				gc.DebugMsg(" Zoom " + strFile);

				Acad.Document doc = acad.GetDocument(strFile);
				if (doc == null || doc.IsDisposed || doc.Database == null)
					return false;
				Editor ed = doc.Editor;

				string sLayout = "";
				Entity pEnt = null;
				Database pDb = doc.Database;
				Point3d pointXref = Point3d.Origin;

				double dScaleFactor = 1;

				double dSizeZoom = Option.GetGridDouble("ZoomSize");
				bool bZoomInsertPoint = Option.GetGridBool("ZoomInsertPoint");

				// An unusable ZoomSize is replaced and saved. A value of 0, a negative value in
				// insertion-point mode, or a value above 500 in extents mode becomes 100 for
				// insertion points or 10 for extents.
				if (dSizeZoom == 0 ||
						(dSizeZoom < 0 && bZoomInsertPoint) ||
						(dSizeZoom > 500 && !bZoomInsertPoint))
				{
					if (bZoomInsertPoint)
						dSizeZoom = 100;
					else
						dSizeZoom = 10;

					Option.SetGrid("ZoomSize", dSizeZoom.ToString());
				}
				double distXZoom = dSizeZoom / 2, distYZoom = distXZoom;
				Point3d minMax = Point3d.Origin;
				Point3d maxMax = Point3d.Origin;


				if (iTarget == 0)
				{
					pDb = acad.GetDatabase(acad.GetValidPathXref(multiRow.File));
					pointXref = GetXrefIP(multiRow.File, pDb, ref dScaleFactor);

					gc.DebugMsg(" => pointXref = " + pointXref.X + "," + pointXref.Y);

				}


				if (pDb == null)
				{
					gc.DebugMsg(" pDb=null ");
					return false;
				}
				Point3d min, max;
				int iCounter = 0;
				// Insertion-point mode uses only the first handle, since the loop breaks after it;
				// extents mode merges all entities into one box. An entity that comes back null
				// ends the zoom with false, while other exceptions per entity are swallowed.
				foreach (long lHandle in multiRow.Handles)
				{
					try
					{
						using (Transaction tr = pDb.TransactionManager.StartTransaction())
						{
							using (Entity ent = pEnt = acad.Handle2Entity(tr, pDb, lHandle, OpenMode.ForRead))
							{
								if (pEnt == null)
								{
									gc.DebugMsg(" pEnt=null ");
									return false;
								}
								sLayout = GetLayoutName(tr, pEnt);

								min = GetPosition(pEnt);
								max = min;

								if (bZoomInsertPoint == false)
								{
									try
									{
										Extents3d ext = GetExtension(pEnt);
										if (ed != null)
										{
											min = ext.MinPoint;
											ext.TransformBy(ed.CurrentUserCoordinateSystem.Inverse());
										}
										min = ext.MinPoint;
										max = ext.MaxPoint;
									}
									catch (System.Exception ex)
									{
										gc.DebugMsg("Extension ERROR: " + ex.Message);
										bZoomInsertPoint = true;
									}
								}
								if (bZoomInsertPoint == true)
								{
									distXZoom = dSizeZoom / 2;
									distYZoom = distXZoom;
									min = GetPosition(pEnt);
									max = min;
								}
								if (iCounter == 0)
								{
									minMax = min;
									maxMax = max;
								}
								else
								{
									minMax = Minimum(minMax, min);
									maxMax = Maximum(maxMax, max);
								}
								iCounter++;
							}
						}
					}
					catch { }
					if (bZoomInsertPoint == true)
						break;
				}
				// Margins: a single entity in extents mode gets ZoomSize percent of its box on
				// each side, so size 10 on a 40 × 20 box gives 4 and 2. Several entities, or
				// insertion-point mode, keep ZoomSize / 2 as an absolute margin.
				if ((bZoomInsertPoint == false) && iCounter == 1)
				{
					distXZoom = dSizeZoom / 100 * (maxMax[0] - minMax[0]);
					distYZoom = dSizeZoom / 100 * (maxMax[1] - minMax[1]);
				}
				minMax = new Point3d(minMax[0] - distXZoom, minMax[1] - distYZoom, minMax[2]);
				maxMax = new Point3d(maxMax[0] + distXZoom, maxMax[1] + distYZoom, maxMax[2]);
				// Insertion-point boxes are shifted by the UCS origin and rotated by the angle
				// between the UCS and world X axes before zooming.
				if (bZoomInsertPoint == true)
				{
					if (ed != null)
					{
						double angle = ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Xaxis.GetAngleTo(Vector3d.XAxis);
						minMax = minMax - ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Origin.GetAsVector();
						maxMax = maxMax - ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Origin.GetAsVector();
						minMax = minMax.RotateBy(-angle, ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Zaxis, Point3d.Origin);
						maxMax = maxMax.RotateBy(-angle, ed.CurrentUserCoordinateSystem.CoordinateSystem3d.Zaxis, Point3d.Origin);
					}
				}

				// The xref conversion scales first, then offsets: scale 2 and xref point (100,0)
				// turn (5,5) into (110,10).
				if (dScaleFactor != 1 && dScaleFactor != 0)
				{
					minMax = minMax * dScaleFactor;
					maxMax = maxMax * dScaleFactor;
				}

				if (pointXref != Point3d.Origin)
				{
					minMax = minMax + pointXref.GetAsVector();
					maxMax = maxMax + pointXref.GetAsVector();
				}

				ZoomWin4(doc, sLayout, minMax, maxMax);
				return true;

			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "Zoom");
			}
			return false;
		}


		/// <summary>
		/// Vrati pozici blokuu
		/// </summary>
		/// <param name="pEnt"></param>
		/// <returns></returns>
		private static Point3d GetPosition(Entity pEnt)
		{
			// Block references use their insertion point; any other entity uses the centre of its
			// extents as returned by GetExtension.
			BlockReference pRef = pEnt as BlockReference;
			if (pRef != null)
			{
				return pRef.Position;
			}
			Extents3d ext = GetExtension(pEnt);
			double X = (ext.MinPoint[0] + ext.MaxPoint[0]) / 2;
			double Y = (ext.MinPoint[1] + ext.MaxPoint[1]) / 2;
			double Z = (ext.MinPoint[2] + ext.MaxPoint[2]) / 2;

			return new Point3d(X, Y, Z);
		}

		/// <summary>
		/// Component-wise minimum, used together with Maximum to grow the zoom box; the result need
		/// not equal either input point.
		/// </summary>
		private static Point3d Minimum(Point3d p1, Point3d p2)
		{
			double X = p1[0] < p2[0] ? p1[0] : p2[0];
			double Y = p1[1] < p2[1] ? p1[1] : p2[1];
			double Z = p1[2] < p2[2] ? p1[2] : p2[2];
			return new Point3d(X, Y, Z);
		}

		private static Point3d Maximum(Point3d p1, Point3d p2)
		{
			double X = p1[0] > p2[0] ? p1[0] : p2[0];
			double Y = p1[1] > p2[1] ? p1[1] : p2[1];
			double Z = p1[2] > p2[2] ? p1[2] : p2[2];
			return new Point3d(X, Y, Z);
		}

		/// <summary>
		/// Finds where an xref sits in its master by scanning the master for block references named
		/// like the xref file without extension, empty blocks included, and taking the first.
		/// Returns that insertion point minus the xref database's INSBASE, and writes its X scale
		/// to dScaleFactor. A non-xref path or no match gives the origin with dScaleFactor
		/// unchanged.
		/// </summary>
		public static Point3d GetXrefIP(string sFile, Database dbXref, ref double dScaleFactor)
		{
			if (acad.IsXrefPath(sFile) == false) return Point3d.Origin;

			gc.DebugMsg(" GetXrefIP(" + sFile + ")");

			string strMaster = acad.GetValidPathMaster(sFile);
			CScanDbInfo pScanDBInfo = new CScanDbInfo(su.GetFileNameWithoutExtension(acad.GetValidPathXref(sFile)));

			pScanDBInfo.ReadAtrib = false;
			pScanDBInfo.ReadBlockRef = true;
			pScanDBInfo.ReadEmptyBlocks = true;
			pScanDBInfo.ReadBlockDef = false;

			List<CBlock> listBlocks = acadUtil.GetBlocks(acad.GetDatabase(strMaster), pScanDBInfo);
			gc.DebugMsg(" listBlocks.Count = " + listBlocks.Count.ToString());
			if (listBlocks.Count == 0) return Point3d.Origin;

			CBlock pBlk = listBlocks[0];
			if (dbXref != null)
				pBlk.pointOrigin -= dbXref.Insbase.GetAsVector();

			dScaleFactor = pBlk.scale[0];

			return pBlk.pointOrigin;
		}

		/// <summary>
		/// Sets the editor view to the box min–max, centred on its middle; a zero height or width
		/// is replaced by 100 drawing units. If setting the view throws, the ZOOM command fallback
		/// is queued for the editor's document instead.
		/// </summary>
		public static void ZoomWin(Editor ed, Point3d min, Point3d max)
		{
			try
			{
				if (ed == null) return;

				Point2d minP = new Point2d(min.X, min.Y);
				Point2d maxP = new Point2d(max.X, max.Y);

				ViewTableRecord acView = new ViewTableRecord();

				acView.CenterPoint = minP + ((maxP - minP) / 2.0);
				acView.Height = maxP.Y - minP.Y;
				if (acView.Height == 0)
				{
					gc.DebugMsg("ZoomWin Height==0  <=" + min.X.ToString() + "," + min.Y.ToString() + " - " + max.X.ToString() + "," + max.Y.ToString());
					acView.Height = 100;
				}
				acView.Width = maxP.X - minP.X;
				if (acView.Width == 0)
				{
					gc.DebugMsg("ZoomWin Width==0  <=" + min.X.ToString() + "," + min.Y.ToString() + " - " + max.X.ToString() + "," + max.Y.ToString());
					acView.Width = 100;
				}
				ed.SetCurrentView(acView);
			}
			catch
			{
				ZoomWin4(ed.Document, "", min, max);
			}
		}

		/// <summary>
		/// Provede Zoom pomoci prikladu ZOOM
		/// </summary>
		/// <param name="doc"></param>
		/// <param name="strLayout"></param>
		/// <param name="min"></param>
		/// <param name="max"></param>
		public static void ZoomWin4(Document doc, string strLayout, Point3d min, Point3d max)
		{
			// Everything is sent as one queued string with echo on. The corners are written as x,y
			// pairs separated by a space, and an empty layout name adds no switch, so the zoom
			// applies to whichever space is current.
			string sMin = su.Double2StringPoint(min.X) + "," + su.Double2StringPoint(min.Y);
			string sMax = su.Double2StringPoint(max.X) + "," + su.Double2StringPoint(max.Y);
			string sCommand = "";
			// Model space needs TILEMODE 1. A named layout is switched to and paper space
			// activated before zooming; its name is quoted, as a space would end the input.
			if (su.Equals(strLayout, "Model"))
				sCommand = "_.TILEMODE 1\r";
			else
			if (!string.IsNullOrEmpty(strLayout))
				sCommand = "_.TILEMODE 0\r_.LAYOUT _S \"" + strLayout + "\"\r_.PSPACE ";

			sCommand += "_.ZOOM _W " + sMin + " " + sMax + "\r";

			doc.SendStringToExecute(sCommand, true, false, true);
		}

		#endregion ZOOMs


		#region GETS

		/// <summary>
		/// Vrati vsechny dostupne bloky podle BlockMasky
		/// </summary>
		/// <param name="pDwgDB"></param>
		/// <param name="pScanInfo"></param>
		/// <returns></returns>
		public static List<CBlock> GetBlocks(Database pDwgDB, CScanDbInfo pScanInfo)
		{
			// Starts ScanDb from an empty list. ScanDb changes flags on pScanInfo, which the
			// caller keeps afterwards.
			List<CBlock> blockList = new List<CBlock>();
			acadUtil.ScanDb(pDwgDB, pScanInfo, ref blockList);

			return blockList;
		}

		/// <summary>
		/// Collects the distinct attribute tags defined by blocks matching strBlockMask, reading
		/// definitions and dynamic properties rather than references. An empty mask returns an
		/// empty list without scanning.
		/// </summary>
		public static List<CAttrib> GetAttributes(Database pDwgDB, string strBlockMask)
		{
			List<CAttrib> pAttribList = new List<CAttrib>();
			if (string.IsNullOrEmpty(strBlockMask)) return pAttribList;

			CScanDbInfo pScanInfo = new CScanDbInfo(strBlockMask);
			pScanInfo.ReadAtrib = true;
			pScanInfo.ReadBlockDef = true;
			pScanInfo.ReadBlockRef = false;
			pScanInfo.ReadDynamicBlocks = true;

			GetAttributes(pDwgDB, pScanInfo, ref pAttribList);
			return pAttribList;
		}

		/// <summary>
		/// Merges one scan's attributes into dicPar by name: a new name is added, and an existing
		/// entry receives the attribute through AddValue. Returns the number of distinct tags from
		/// this scan, not the size of the dictionary.
		/// </summary>
		public static int LoadParameters(Database pDwgDB, CScanDbInfo pScanInfo, ref Dictionary<String, CAttrib> dicPar)
		{
			List<CAttrib> attList = new List<CAttrib>();
			GetAttributes(pDwgDB, pScanInfo, ref attList);

			foreach (CAttrib att in attList)
			{
				if (!dicPar.ContainsKey(att.Name))
					dicPar.Add(att.Name, att);
				else
					dicPar[att.Name].AddValue(att);
			}

			return attList.Count;
		}

		/// <summary>
		/// Scans with ReadAtrib forced on, and the flag stays on for the caller. Keeps the first
		/// attribute per tag across all blocks, matched through GetAttrib. With bAttCheckLength the
		/// kept entry's length becomes the longest text seen, so values AB and ABCDE give 5.
		/// Returns the total list count, including entries the caller passed in.
		/// </summary>
		public static int GetAttributes(Database pDwgDB, CScanDbInfo pScanInfo, ref List<CAttrib> attList)
		{
			List<CBlock> blockList = new List<CBlock>();

			pScanInfo.ReadAtrib = true;
			acadUtil.ScanDb(pDwgDB, pScanInfo, ref blockList);

			foreach (CBlock pBlock in blockList)
			{
				if (pBlock != null)
					foreach (CAttrib att in pBlock.pAtribList)
					{
						CAttrib attTmp = GetAttrib(attList, att.tag);
						if (attTmp == null)
						{
							attList.Add(att);
							attTmp = att;
						}

						if (pScanInfo.bAttCheckLength == true)
						{
							attTmp.length = Math.Max(attTmp.length, att.textString.Length);
						}
					}

			}
			return attList.Count;
		}

		/// <summary>
		/// Vrati ObjectId Markeru bloku
		/// </summary>
		/// <param name="pDb"></param>
		/// <param name="lHandle"></param>
		/// <returns></returns>
		public static List<ObjectId> GetBlockMarks(Database pDb, long lHandle)
		{
			// Marks are found through their REGAPP_BLOCK_MARK xdata handle, as written by
			// SetXDataHandle in MarkCreate.
			return GetObjectsFromXData(pDb, dm.REGAPP_BLOCK_MARK, lHandle);
		}

		/// <summary>
		/// Returns every object in model space and in every paper-space layout whose first
		/// extended-data handle under strRegapp equals lHandle. Only layout records are scanned, so
		/// objects inside block definitions are not found. A null database or a zero handle returns
		/// an empty list before the cursor is changed.
		/// </summary>
		public static List<ObjectId> GetObjectsFromXData(Database pDwgDB, string strRegapp, long lHandle)
		{
			List<ObjectId> cRet = new List<ObjectId>();
			if (pDwgDB == null || lHandle == 0)
				return cRet;

			Cursor dmCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				using (Transaction tr = pDwgDB.TransactionManager.StartTransaction())
				{
					try
					{
						BlockTable bTable = (BlockTable)tr.GetObject(pDwgDB.BlockTableId, OpenMode.ForRead);
						foreach (ObjectId btrId in bTable)
						{
							BlockTableRecord pBTR = (BlockTableRecord)tr.GetObject(btrId, OpenMode.ForRead);
							if (!pBTR.IsLayout) continue;
							foreach (ObjectId objId in pBTR)
							{
								DBObject pObj = tr.GetObject(objId, OpenMode.ForRead, false, true);
								if (pObj == null) continue;

								if (lHandle != acadUtil.GetXDataHandle(pObj, strRegapp)) continue;
								cRet.Add(pObj.ObjectId);

							}
						}
					}
					catch (System.Exception ex)
					{
						gc.DebugError(ex, "GetObjectsFromRegapp");
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetObjectsFromRegapp2");
			}

			Cursor.Current = dmCursor;

			return cRet;
		}

		/// <summary>
		/// Adds CBlock objects for matching block references of a drawing to blockList. Each xref
		/// definition whose name passes the mask prefix is scanned through its own database and
		/// then skipped as a block. Model space is read when bFromModelSpace is set and other
		/// layout records when bFromLayouts is set. An error ends the scan, keeping what was
		/// collected.
		/// </summary>
		public static void ScanDb(Database pDwgDB, CScanDbInfo pScanDbInfo, ref List<CBlock> blockList)
		{
			if (pDwgDB == null)
				return;

			Cursor dmCursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;

			gc.DebugMsg("ScanDb=" + acad.GetFileName(pDwgDB)
				+ " bReadBlockDef=" + pScanDbInfo.ReadBlockDef.ToString()
				+ " bReadBlockRef=" + pScanDbInfo.ReadBlockRef.ToString()
				+ " bReadAecObjects=" + pScanDbInfo.ReadAecObjects.ToString()
				+ " bFromXref=" + pScanDbInfo.bFromXref.ToString()
				+ " bFromModelSpace=" + pScanDbInfo.bFromModelSpace.ToString()
				+ " bFromLayouts=" + pScanDbInfo.bFromLayouts.ToString()
				+ " ReadAnonymousBlocks=" + pScanDbInfo.ReadAnonymousBlocks.ToString()
				+ " ReadConstAttrib=" + pScanDbInfo.ReadConstAttrib.ToString());

			// These changes to the caller's settings persist: AEC objects are switched off, and
			// references are switched on when definitions are not read.
			pScanDbInfo.ReadAecObjects = false;
			if (!pScanDbInfo.ReadBlockDef) pScanDbInfo.ReadBlockRef = true;

			try
			{
				using (Transaction tr = pDwgDB.TransactionManager.StartTransaction())
				{
					try
					{
						using (BlockTable bTable = (BlockTable)tr.GetObject(pDwgDB.BlockTableId, OpenMode.ForRead))
						{
							foreach (ObjectId bid in bTable)
							{
								if (pScanDbInfo.ReadBlockDef || pScanDbInfo.bFromXref)
								{
									using (BlockTableRecord pBTR = (BlockTableRecord)tr.GetObject(bid, OpenMode.ForRead))
									{
										if (pScanDbInfo.bFromXref)
										{
											if (pBTR.IsFromExternalReference || pBTR.IsFromOverlayReference)
											{
												// The xref filter is the mask text before the xref
												// delimiter, or before the first '*' when the
												// delimiter is missing or comes first. With no such
												// prefix, every xref is followed. A mask of PLAN,
												// the delimiter and DOOR* follows only xrefs whose
												// names match PLAN.
												int iPos = pScanDbInfo.strBlockMask.IndexOf(dm.XREF_NAME_DELIMITER);
												if (iPos <= 0) iPos = pScanDbInfo.strBlockMask.IndexOf('*');
												if (iPos > 0)
												{
													if (!su.VyhovujeMaska(pBTR.Name, pScanDbInfo.strBlockMask.Substring(0, iPos)))
													{
														gc.DebugMsg("XReferencia " + pBTR.Name + " nevyhovuje maske " + pScanDbInfo.strBlockMask + " => " + pScanDbInfo.strBlockMask.Substring(0, iPos));
														continue;
													}
													gc.DebugMsg("XReferencia " + pBTR.Name + " VYhovuje maske " + pScanDbInfo.strBlockMask);
												}

												CExtDWG pExt = GetXrefDwg(pBTR);
												gc.DebugMsg("pScanDbInfo.bFromXref btr=" + pBTR.Name
													 + " btr.IsFromExternalReference=" + pBTR.IsFromExternalReference);

												if (pExt != null)
												{
													gc.DebugMsg(" GetXrefDwg pExt != null ");
													// While the xref is scanned, pXrefDWG marks its
													// blocks as coming from it, and bFromXref is cleared
													// so nested xrefs are not followed. Both are
													// restored afterwards.
													pScanDbInfo.pXrefDWG = pExt;

													// vypnuti promenych
													pScanDbInfo.bFromXref = false;
													ScanDb(pExt.Database, pScanDbInfo, ref blockList);
													// prepnuti promenych
													pScanDbInfo.bFromXref = true;
													pScanDbInfo.pXrefDWG = null;
												}

												continue;
											}
										}
									}
								}
								// Records other than model space pass this test when bFromLayouts
								// is set. The name check below then keeps only layout records
								// whose names start with '*' followed by M for model space or P
								// for paper space.
								if (((bid == bTable[BlockTableRecord.ModelSpace]) && pScanDbInfo.bFromModelSpace)
								|| ((pScanDbInfo.bFromLayouts) && (bid != bTable[BlockTableRecord.ModelSpace])))
								{
									using (BlockTableRecord pBTR = (BlockTableRecord)tr.GetObject(bid, OpenMode.ForRead))
									{
										if (pBTR.IsLayout && pBTR.Name[0] == '*')
											if (((pScanDbInfo.bFromModelSpace) && (pBTR.Name[1] == 'M')) || ((pScanDbInfo.bFromLayouts) && (pBTR.Name[1] == 'P')))
												ScanBTR(tr, pBTR, pScanDbInfo, ref blockList);
									}
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						gc.DebugError(ex, "ScanDb1");
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "ScanDb2");
			}

			Cursor.Current = dmCursor;
			gc.DebugMsg(" ScanDb END ");
		}


		/// <summary>
		/// Vraci jmeno layoutu pro dany entity
		/// </summary>
		/// <param name="trans"></param>
		/// <param name="pBTR"></param>
		/// <returns></returns>
		public static string GetLayoutName(Transaction trans, BlockTableRecord pBTR)
		{
			// Returns the layout name of a layout record. A record that is not a layout, a null
			// argument or a record without a layout id gives an empty string.
			string strLayoutName = "";
			try
			{
				if (trans != null && pBTR != null)
					if (pBTR.IsLayout == true)
					{
						ObjectId layoutId = pBTR.LayoutId;
						if (layoutId.IsNull) return "";

						using (Layout layout = (Layout)trans.GetObject(layoutId, OpenMode.ForRead))
						{
							strLayoutName = layout.LayoutName;
						}

					}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetLayoutName");
			}
			return strLayoutName;
		}

		/// <summary>
		/// Convenience overload with its own read-only transaction, disposed without commit.
		/// </summary>
		public static string GetLayoutName(Entity ent)
		{
			if (ent != null && ent.Database != null)
				using (Transaction trans = ent.Database.TransactionManager.StartTransaction())
					return GetLayoutName(trans, ent);
			else
				return "";
		}

		/// <summary>
		/// Tries the entity's BlockId and then its OwnerId, and returns the first layout name
		/// found.
		/// </summary>
		public static string GetLayoutName(Transaction trans, Entity ent)
		{
			string strLayoutName = "";
			try
			{
				if (trans != null && ent != null)
				{
					ObjectIdCollection ids = new ObjectIdCollection();
					ids.Add(ent.BlockId);
					ids.Add(ent.OwnerId);

					foreach (ObjectId id in ids)
					{
						using (DBObject dBObject = trans.GetObject(id, OpenMode.ForRead))
						{
							if (dBObject != null)
							{
								strLayoutName = GetLayoutName(trans, dBObject as BlockTableRecord);
								if (!string.IsNullOrEmpty(strLayoutName))
									return strLayoutName;
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetLayoutName");
			}
			return strLayoutName;
		}

		/// <summary>
		/// Nastavuje pro dany entity jmeno layoutu
		/// </summary>
		/// <param name="trans"></param>
		/// <param name="pBTR"></param>
		/// <param name="strLayout"></param>
		/// <returns></returns>
		public static bool SetLayoutName(Transaction trans, BlockTableRecord pBTR, string strLayout)
		{
			// Renames the layout that owns the given space record while the record's database is
			// locked. Returns true whenever a layout is found, also when the name is already
			// equal.
			bool bRC = false;
			DocumentLock docLock = null;
			try
			{
				if (trans != null && pBTR != null)
					if (pBTR.IsLayout == true)
					{
						docLock = acad.GetDocumentLock(pBTR.Database);
						using (DBObject dBObject = trans.GetObject(pBTR.LayoutId, OpenMode.ForWrite))
						{
							Layout layout = dBObject as Layout;
							if (layout != null)
							{
								if (!strLayout.Equals(layout.LayoutName))
									layout.LayoutName = strLayout;
								bRC = true;
							}
						}
					}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetLayoutName BTR (" + strLayout + ")");
			}

			if (docLock != null)
				docLock.Dispose();


			return bRC;
		}

		/// <summary>
		/// Tries the entity's BlockId and then its OwnerId, and stops at the first record whose
		/// layout was renamed.
		/// </summary>
		public static bool SetLayoutName(Transaction trans, Entity ent, string strLayout)
		{
			if (trans == null || ent == null || ent.Database == null)
				return false;

			ObjectIdCollection ids = new ObjectIdCollection();

			try
			{
				if (trans != null && ent != null)
				{
					ids.Add(ent.BlockId);
					ids.Add(ent.OwnerId);

					foreach (ObjectId id in ids)
					{
						using (DBObject dBObject = trans.GetObject(id, OpenMode.ForRead))
						{
							bool bRes = SetLayoutName(trans, dBObject as BlockTableRecord, strLayout);
							if (bRes) return bRes;
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetLayoutName(" + strLayout + ")");
			}
			return false;
		}

		/// <summary>
		/// Vrati true pokud je blok dynamicky
		/// </summary>
		/// <param name="pRef"></param>
		/// <returns></returns>
		public static bool IsDynamicBlock(BlockReference pRef)
		{
			// Reading IsDynamicBlock can throw. After a failure it is read once more after a 50 ms
			// pause, and as a last check the id of the dynamic block record is tested for
			// validity.
			if (pRef == null)
				return false;
			try
			{
				if (pRef.IsDynamicBlock)
					return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "IsDynamicBlock(" + pRef.Name + ")");
				Thread.Sleep(50);
				try
				{
					if (pRef.IsDynamicBlock)
						return true;
				}
				catch (System.Exception ex2)
				{
					gc.DebugErrorLog(ex2, "IsDynamicBlock druhy pokus ");
					if (pRef.DynamicBlockTableRecord.IsValid)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads one block reference by handle with attributes, properties and attribute
		/// definitions. A handle that is not a block reference gives null through
		/// BlockRef2BlockObj.
		/// </summary>
		public static CBlock GetBlockObj(Database pDb, long lHandle)
		{
			CScanDbInfo pScanInfo = new CScanDbInfo("");
			pScanInfo.ReadAtrib = true;          // pro kazdy blok chceme i atributy
			pScanInfo.ReadAllProperties = true;  // pro kazdy blok chceme i properties
			pScanInfo.ReadAttDefinition = true;  // pro kazdy blok chceme i atributy deffinici

			CBlock blockDef = null;
			using (Transaction pTran = pDb.TransactionManager.StartTransaction())
			{
				using (Entity ent = acad.Handle2Entity(pTran, pDb, lHandle, OpenMode.ForRead))
				{
					blockDef = acadUtil.BlockRef2BlockObj(pTran, ent as BlockReference, pScanInfo);
				}
			}

			return blockDef;
		}

		public static string GetBlockName(Database pDb, long lHandle)
		{
			string sRet = "";
			using (Transaction pTran = pDb.TransactionManager.StartTransaction())
			{
				using (Entity ent = acad.Handle2Entity(pTran, pDb, lHandle, OpenMode.ForRead))
				{
					sRet = acadUtil.GetBlockName(pTran, ent as BlockReference);
				}
			}

			return sRet;
		}

		/// <summary>
		/// For a dynamic block, returns the name of its dynamic definition rather than the record
		/// of this reference. A '*' inside a name that does not start with '*' is replaced by
		/// XREF_NAME_DELIMITER, so PLAN*DOOR becomes PLAN, the delimiter and DOOR. Names starting
		/// with '*' keep their star.
		/// </summary>
		public static string GetBlockName(Transaction trans, BlockReference pRef)
		{
			if (trans == null || pRef == null || pRef.IsDisposed || pRef.Database == null)
				return "";

			string sRet = pRef.Name;

			try
			{
				if (IsDynamicBlock(pRef))
				{
					using (Transaction t = pRef.Database.TransactionManager.StartTransaction())
					{
						using (DBObject pObj = t.GetObject(pRef.DynamicBlockTableRecord, OpenMode.ForRead))
						{
							if (pObj != null)
							{
								BlockTableRecord btr = pObj as BlockTableRecord;
								if (btr != null)
								{
									sRet = btr.Name;
								}
							}
						}
					}
				}

				if (sRet.Length > 0 && sRet[0] != '*' && sRet.Contains("*"))
				{
					sRet = sRet.Replace("*", dm.XREF_NAME_DELIMITER);
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetBlockName");
			}

			return sRet;
		}

		/// <summary>
		/// Renames the block definition behind the reference, or the dynamic definition for a
		/// dynamic block, so every reference to that block shows the new name. Returns false when
		/// the record is not write-enabled after the upgrade, or when renaming throws.
		/// </summary>
		public static bool SetBlockName(Transaction trans, BlockReference pRef, string strBlockName)
		{
			if (trans == null || pRef == null || pRef.Database == null)
				return false;

			try
			{
				bool bRet = false;
				ObjectId ID = pRef.BlockTableRecord;
				if (IsDynamicBlock(pRef))
				{
					ID = pRef.DynamicBlockTableRecord;
				}

				using (DBObject pObj = trans.GetObject(ID, OpenMode.ForRead))
				{
					BlockTableRecord btr = pObj as BlockTableRecord;

					if (btr != null)
					{
						btr.UpgradeOpen();
						if (btr.IsWriteEnabled)
						{
							btr.Name = strBlockName;
							bRet = true;
						}
					}

					return bRet;
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetBlockName(" + strBlockName + ")");
			}

			return false;
		}

		/// <summary>
		/// Nastavuje velikost skalovani bloku
		/// </summary>
		/// <param name="pRef"></param>
		/// <param name="dScale"></param>
		/// <returns></returns>
		public static bool SetScale(BlockReference pRef, double dScale)
		{
			// Sets one uniform scale on all three axes; a scale of zero is rejected before the
			// reference is touched.
			if (pRef == null || pRef.Database == null || dScale == 0)
				return false;

			try
			{
				pRef.ScaleFactors = new Scale3d(dScale);
				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetScale(" + dScale.ToString() + ")");
			}
			return false;
		}

		/// <summary>
		/// Renames every layout whose name equals strLayoutOld exactly. The document lock is taken
		/// at a match and released at the end.
		/// </summary>
		public static bool RenameLayout(Transaction trans, Database db, string strLayoutOld, string strLayoutNew)
		{
			if (trans == null || db == null)
				return false;

			DocumentLock docLock = null;
			bool bRet = false;

			try
			{
				using (DBDictionary lays = (DBDictionary)trans.GetObject(db.LayoutDictionaryId, OpenMode.ForRead))
				{
					foreach (DictionaryEntry de in lays)
					{
						using (Layout lay = (Layout)trans.GetObject((ObjectId)de.Value, OpenMode.ForRead))
							if (strLayoutOld.Equals(lay.LayoutName))
							{
								docLock = acad.GetDocumentLock(db);
								if (acad.UpgradeOpen(lay))
								{
									lay.LayoutName = strLayoutNew;
									bRet = true;
								}
							}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "RenameLayout(" + strLayoutNew + ", " + strLayoutOld + ") ");
			}

			if (docLock != null)
				docLock.Dispose();
			return bRet;
		}

		/// <summary>
		/// Renames a layer found by name. The layer table is opened for write, and the record is
		/// opened with openErased true and its name checked again before the rename.
		/// </summary>
		public static bool RenameLayer(Transaction trans, Database db, string strOld, string strNew)
		{
			if (trans == null || db == null)
				return false;

			DocumentLock docLock = null;
			bool bRet = false;

			try
			{
				LayerTable lt = (LayerTable)trans.GetObject(db.LayerTableId, OpenMode.ForWrite);
				if (lt != null && lt.Has(strOld) && lt[strOld] != ObjectId.Null)
				{
					using (LayerTableRecord ltr = (LayerTableRecord)trans.GetObject(lt[strOld], OpenMode.ForWrite, true))
					{
						if (ltr.Name == strOld)
						{
							docLock = acad.GetDocumentLock(db);
							gc.DebugMsg("RenameLayer " + strOld + " => " + strNew);
							ltr.Name = strNew;
							bRet = true;
						}
					}
				}
				else
				{
					gc.DebugMsg("RenameLayer !LT.Has(" + strOld + ")");
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "RenameLayer(" + strNew + ", " + strOld + ") ");
			}

			if (docLock != null)
				docLock.Dispose();
			return bRet;
		}


		/// <summary>
		/// Turns the block references of one space record into CBlock objects. Filters run in this
		/// order: layer mask, exact BlockReference type, and dynamic blocks when they are not
		/// wanted. Then come an empty name, blocks without attributes unless ReadEmptyBlocks,
		/// anonymous names unless ReadAnonymousBlocks, and last the mask in TrebaCitat. iCounter
		/// counts references that pass the first three filters and is only logged.
		/// </summary>
		public static void ScanBTR(Transaction trans, BlockTableRecord pBTR, CScanDbInfo pScanDbInfo, ref List<CBlock> blockList)
		{
			if (pBTR == null || pBTR.Database == null || blockList == null || trans == null || trans.IsDisposed)
			{
				gc.DebugMsg("ScanBTR pBTR == null");
				return;
			}

			Database dbNew = pBTR.Database;
			int iCounter = 0;
			string strFile = acad.GetFileName(dbNew);
			gc.DebugMsg("ScanBTR"
				+ " strFile=" + strFile
				+ " strBlockMask=" + pScanDbInfo.strBlockMask
				+ " bReadAecObjects=" + pScanDbInfo.ReadAecObjects.ToString()
				+ " pBTR.Name=" + pBTR.Name
				+ " trans.AutoDelete=" + trans.AutoDelete.ToString());
			try
			{
				foreach (ObjectId objId in pBTR)
				{
					using (Entity pEnt = trans.GetObject(objId, OpenMode.ForRead, false, true) as Entity)
					{
						if (pEnt == null)
							continue;
						if (pScanDbInfo.IsLayerFilter && !su.VyhovujeMaska(pEnt.Layer, pScanDbInfo.LayerMask))
							continue;

						if (su.EqualsType(pEnt, typeof(BlockReference)))
						{
							BlockReference pRef = pEnt as BlockReference;
							if (pRef == null)
								continue;

							if (!pScanDbInfo.ReadDynamicBlocks)
								if (IsDynamicBlock(pRef))
									continue;

							iCounter++;
							bool bHasAttribs = HasAttributes(pRef);

							string blockName = GetBlockName(trans, pRef);

							if (string.IsNullOrEmpty(blockName)) continue;
							if (!pScanDbInfo.ReadEmptyBlocks && !bHasAttribs) continue;
							if (blockName[0] == '*' && !pScanDbInfo.ReadAnonymousBlocks) continue;
							if (!TrebaCitat(blockName, pScanDbInfo)) continue;
							CBlock pBlock = BlockRef2BlockObj(trans, pRef, pScanDbInfo);
							if (pBlock != null)
							{
								pBlock.isEmpty = !bHasAttribs;
								// A block is kept when definitions are read, when attributes are
								// not read, when empty blocks are wanted, or when it produced at
								// least one attribute.
								if (pScanDbInfo.ReadBlockDef || !pScanDbInfo.ReadAtrib || pScanDbInfo.ReadEmptyBlocks || pBlock.pAtribList.Count > 0)
									blockList.Add(pBlock);
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "ScanBTR");
			}
			gc.DebugMsg(" ScanBTR - iCounter=" + iCounter.ToString() + " blockList=" + blockList.Count.ToString());
		}

		/// <summary>
		/// A dynamic block counts as having attributes even with an empty attribute collection; its
		/// dynamic properties are read like attributes.
		/// </summary>
		private static bool HasAttributes(BlockReference pBRef)
		{
			try
			{
				if (pBRef != null && pBRef.AttributeCollection != null && pBRef.AttributeCollection.Count > 0)
					return true;

				if (IsDynamicBlock(pBRef))
					return true;

			}
			catch (System.Exception ex)
			{
				string sName = "";
				if (pBRef != null)
					sName = pBRef.Name + " H:" + pBRef.Handle.Value.ToString();
				gc.DebugErrorLog(ex, "HasAttributes(" + sName + ")");
			}

			return false;
		}

		/// <summary>
		/// In an xref scan with a mask other than '*', a block name without the delimiter gets the
		/// xref name and the delimiter in front before matching. For xref PLAN and block DOOR, the
		/// name tested is PLAN, delimiter, DOOR, so a mask of PLAN, the delimiter and D* matches.
		/// </summary>
		public static bool TrebaCitat(string blockName, CScanDbInfo pScanDbInfo)
		{
			// filtrovat bloky podle masky, pokud nemaji jen platit pro atributy, a to kontrolujeme pozdeji
			string strMask = pScanDbInfo.strBlockMask;
			if (pScanDbInfo.pXrefDWG != null)
				if (pScanDbInfo.strBlockMask != "*")
					if (!string.IsNullOrEmpty(pScanDbInfo.pXrefDWG.XrefName))
						if (!blockName.Contains(dm.XREF_NAME_DELIMITER))
							blockName = pScanDbInfo.pXrefDWG.XrefName + dm.XREF_NAME_DELIMITER + blockName;

			if (su.VyhovujeMaska(blockName, strMask))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the first attribute whose tag matches strFormula by CAttrib.IsEqualFormula. An
		/// empty formula or no match gives null.
		/// </summary>
		public static CAttrib GetAttrib(List<CAttrib> pAtribList, string strFormula)
		{
			if (string.IsNullOrEmpty(strFormula)) return null;

			foreach (CAttrib attr in pAtribList)
			{
				if (attr != null && CAttrib.IsEqualFormula(strFormula, attr.tag)) return attr;
			}

			return null;
		}

		/// <summary>
		/// Vybere informace z definice bloku
		/// </summary>
		/// <param name="pDef"></param>
		/// <param name="pScanDbInfo"></param>
		/// <returns></returns>
		public static CBlock BlockDef2BlockObj(Transaction trans, BlockTableRecord pDef, CScanDbInfo pScanDbInfo)
		{
			// Builds a CBlock from a definition rather than a reference. The dynamic test runs
			// last, so a dynamic anonymous definition is typed as DynamicBlock. isEmpty is
			// computed only when attributes are read.
			if (pDef == null)
			{
				gc.DebugMsg("\n!!!BlockDef2BlockObj !pDef");
				return null;
			}

			if (!TrebaCitat(pDef.Name, pScanDbInfo)) return null;

			CBlock blockObj = null;
			try
			{
				blockObj = new CBlock(EntType.BlockRef);
				if (pDef.IsAnonymous)
					blockObj.entType = EntType.AnonymousBlock;
				if (pDef.IsDynamicBlock)
					blockObj.entType = EntType.DynamicBlock;
				blockObj.blockName = pDef.Name;
				blockObj.handle = pDef.Handle.Value;
				blockObj.objectId = pDef.ObjectId;
				blockObj.database = pDef.Database;

				if (pScanDbInfo.ReadAtrib)
				{
					acadUtil.LoadAttributeDefinition(trans, pDef, ref blockObj.pAtribList, pScanDbInfo);
					blockObj.isEmpty = blockObj.pAtribList.Count == 0;
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "BlockDef2BlockObj");
			}
			return blockObj;
		}

		/// <summary>
		/// Returns the allowed values of the dynamic property behind a grid cell, found through the
		/// row's file and handle and the column's formula tag. Gives null for a missing file or
		/// handle, an entity without dynamic properties, a read-only property or one without a
		/// value list, or no matching tag.
		/// </summary>
		public static System.Collections.Generic.List<string> Cell2List(DataGridViewCell cell)
		{
			gc.DebugMsg("Cell2List " + cell.OwningColumn.Name + " formula=" + su.ToString(cell.OwningColumn.Tag as string));
			string strFile = dm.GetDwgPath(cell.OwningRow);
			long lHandle = su.String2Long(dm.GetCellValue(cell.OwningRow, dbUtil.DmColumnHandle));
			if (string.IsNullOrEmpty(strFile) || lHandle == 0)
				return null;

			try
			{
				Acad.Document acDocTarget = null;
				Database pDb = null;

				acDocTarget = acad.GetOpenedDocument(strFile);
				if (acDocTarget != null) pDb = acDocTarget.Database;
				else pDb = acad.GetDatabase(strFile, false);

				if (pDb == null)
				{
					gc.DebugMsg("pDb == null");
					return null;
				}

				using (Transaction pTran = pDb.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = acad.Handle2Entity(pTran, pDb, lHandle, OpenMode.ForRead))
					{
						BlockReference pRef = pEnt as BlockReference;
						List<CAttrib> listAtt = new List<CAttrib>();

						if (pRef == null)
						{
							gc.DebugMsg("pRef == null");
						}
						else
							acadUtil.GetDynBlockRefAtt(pRef, ref listAtt);

						if (listAtt.Count == 0)
							return null;

						string strTag = CAttrib.Formula2TagName(cell.OwningColumn.Tag as string);

						foreach (CAttrib att in listAtt)
						{
							if (su.Equals(strTag, att.tag))
							{
								if (!att.isReadOnly && att.allowedValues != null)
								{

									List<String> retList = new List<string>();
									foreach (Object obj in att.allowedValues)
									{
										retList.Add(su.ToString(obj));
									}
									return retList;
								}
								return null;
							}
						}
					}
				}

				return null;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "Cell2List");
			}

			return null;

		}


		/// <summary>
		/// Gives null for a missing entity or one that is not a block reference.
		/// </summary>
		public static CBlock Entity2BlockObj(Database db, long lHandle, CScanDbInfo pScanDbInfo)
		{
			using (Transaction pTran = db.TransactionManager.StartTransaction())
			{
				using (Entity pEnt = acad.Handle2Entity(pTran, db, lHandle, OpenMode.ForRead))
				{
					if (pEnt == null)
						return null;
					BlockReference pRef = pEnt as BlockReference;
					if (pRef != null)
						return BlockRef2BlockObj(pTran, pRef, pScanDbInfo);
				}
			}

			return null;
		}

		/// <summary>
		/// True when the id opens to an entity for which su.EqualsType(pEnt, typeof(Polyline)) is
		/// true. An invalid id, a missing database or any exception gives false.
		/// </summary>
		public static bool IsPolyline(ObjectId polyId)
		{
			bool bRet = false;
			try
			{
				if (!polyId.IsValid)
					return false;

				Database db = polyId.Database;
				if (db == null || db.IsDisposed)
					return false;

				using (Transaction trLocal = db.TransactionManager.StartTransaction())
				{
					using (Entity pEnt = (Entity)trLocal.GetObject(polyId, OpenMode.ForRead, false, true))
					{
						if (su.EqualsType(pEnt, typeof(Polyline)))
						{
							bRet = true;
						}
					}
				}
			}
			catch
			{
			}

			return bRet;
		}

		/// <summary>
		/// Fills a CBlock with name, type, drawing name, layout, position, color, layer, scale,
		/// rotation, visibility and handle. When ReadAtrib is set it then adds dynamic properties,
		/// attribute references and definition data, in that order. Constant attribute references
		/// are taken only with ReadConstAttrib. An exception leaves a partly filled object, which
		/// is still returned.
		/// </summary>
		public static CBlock BlockRef2BlockObj(Transaction trans, BlockReference pBRef, CScanDbInfo pScanDbInfo)
		{
			if (pBRef == null || trans == null)
			{
				gc.DebugMsg("\n!!!BlockRef2BlockObj !pBRef");
				return null;
			}

			if (pBRef.IsDisposed || trans.IsDisposed)
			{
				gc.DebugMsg("\n!!!BlockRef2BlockObj pBRef.IsDisposed !!!!!!!!!!!! || trans.IsDisposed ");
				return null;
			}

			if (pBRef.Database == null)
			{
				gc.DebugMsg("\n!!!BlockRef2BlockObj pBRef.BlockTableRecord == null || pBRef.Database == null ");
				return null;
			}

			bool bAtt = pScanDbInfo.ReadAtrib;     // pro kazdy blok chceme i atributy

			Database db = pBRef.Database;
			CBlock blockObj = null;

			try
			{
				string blockName = GetBlockName(trans, pBRef);

				blockObj = new CBlock(EntType.BlockRef);
				if (IsDynamicBlock(pBRef))
					blockObj.entType = EntType.DynamicBlock;
				blockObj.dwgName = acad.GetFileName(db);
				if (blockName.Length > 0 && blockName[0] == '*') blockObj.entType = EntType.AnonymousBlock;
				// Blocks read through an xref get the master drawing name, the delimiter, and the
				// xref file name without extension when both files share a folder, or the full
				// xref path otherwise. The block name is prefixed with the xref name unless it
				// already starts with it.
				if (pScanDbInfo.pXrefDWG != null)
				{
					if (pScanDbInfo.pXrefDWG.parentDB != null) blockObj.dwgName = acad.GetFileName(pScanDbInfo.pXrefDWG.parentDB);

					string strPath = su.GetFileNameWithoutExtension(pScanDbInfo.pXrefDWG.XrefPath);
					if (Path.GetDirectoryName(blockObj.dwgName).Equals(Path.GetDirectoryName(pScanDbInfo.pXrefDWG.XrefPath), StringComparison.InvariantCultureIgnoreCase))
					{
						blockObj.dwgName += dm.XREF_NAME_DELIMITER + su.GetFileNameWithoutExtension(pScanDbInfo.pXrefDWG.XrefPath);
					}
					else
					{
						blockObj.dwgName += dm.XREF_NAME_DELIMITER + pScanDbInfo.pXrefDWG.XrefPath;
					}

					if (blockName.StartsWith(pScanDbInfo.pXrefDWG.XrefName + dm.XREF_NAME_DELIMITER, StringComparison.InvariantCultureIgnoreCase))
					{
						blockObj.blockName = blockName;
					}
					else
					{
						blockObj.blockName = pScanDbInfo.pXrefDWG.XrefName + dm.XREF_NAME_DELIMITER + blockName;
					}


				}
				else
				{
					blockObj.blockName = blockName;
				}

				if (pScanDbInfo.ReadExtents)
				{
					try
					{
						Extents3d ext = GetExtension(pBRef);
						blockObj.pointMin = ext.MinPoint;
						blockObj.pointMax = ext.MaxPoint;
					}
					catch { }
				}

				blockObj.layout = GetLayoutName(trans, pBRef);

				blockObj.pointOrigin = pBRef.Position;

				blockObj.colorIndex = pBRef.ColorIndex;
				blockObj.color = pBRef.Color;
				ObjectId idLayer = pBRef.LayerId;
				if (idLayer.IsValid)
					blockObj.layer = pBRef.Layer;
				blockObj.scale = pBRef.ScaleFactors;
				blockObj.RotationRad = pBRef.Rotation;
				blockObj.visible = pBRef.Visible;

				blockObj.handle = acad.Entity2Handle(pBRef);
				blockObj.objectId = pBRef.ObjectId;
				blockObj.database = db;

				if (!bAtt) return blockObj;
				if (pScanDbInfo.ReadDynamicBlocks)
					DynBlockRef2BlockObj(pBRef, ref blockObj);

				List<AttributeReference> listAtt = GetAttributeReferences(trans, pBRef);
				foreach (AttributeReference attRef in listAtt)
				{
					if (attRef == null || string.IsNullOrEmpty(attRef.Tag))
						continue;
					if (!attRef.IsConstant || pScanDbInfo.ReadConstAttrib)
						blockObj.pAtribList.Add(new CAttrib(attRef, pScanDbInfo));

				}
				ClearList(listAtt);

				// Definitions are merged after the references, and GetAttrib finds tags already
				// taken from references, so definitions only add missing tags and definition data.
				using (DBObject pDef = trans.GetObject(pBRef.BlockTableRecord, OpenMode.ForRead, true, true))
				{
					if (pDef != null)
					{
						LoadAttributeDefinition(trans, pDef as BlockTableRecord, ref blockObj.pAtribList, pScanDbInfo);
					}
				}

			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "BlockRef2BlockObj");
			}

			return blockObj;
		}

		/// <summary>
		/// Vymaze seznam odkazu na referencni texty a empy nastavi
		/// </summary>
		/// <param name="listAtt"></param>
		public static void ClearList(List<AttributeReference> listAtt)
		{
			// Disposes every wrapper in the list and empties it. Objects taken from the list
			// earlier must not be used afterwards.
			if (listAtt == null)
				return;
			for (int i = 0; i < listAtt.Count; i++)
			{
				if (listAtt[i] != null && !listAtt[i].IsDisposed)
					listAtt[i].Dispose();
				listAtt[i] = null;
			}
			listAtt.Clear();
		}

		/// <summary>
		/// Vymaze seznam odkazu na definicni texty a empy nastavi
		/// </summary>
		/// <param name="listAtt"></param>
		public static void ClearList(List<AttributeDefinition> listAtt)
		{
			// Same release for attribute definitions; definitions taken from the list earlier must
			// not be used afterwards.
			if (listAtt == null)
				return;
			for (int i = 0; i < listAtt.Count; i++)
			{
				if (listAtt[i] != null && !listAtt[i].IsDisposed)
					listAtt[i].Dispose();
				listAtt[i] = null;
			}
			listAtt.Clear();
		}

		/// <summary>
		/// Gives a null id for a null text, or when reading the style id throws.
		/// </summary>
		public static ObjectId GetTextStyle(DBText pEnt)
		{
			if (pEnt != null)
			{
				try
				{
					return pEnt.TextStyleId;
				}
				catch
				{ }
			}

			return ObjectId.Null;
		}

		/// <summary>
		/// Vrat dlisitu vlastnosti daneho dynamickeho bloku
		/// </summary>
		/// <param name="pBlkRef"></param>
		/// <param name="attribList"></param>
		/// <returns></returns>
		public static bool GetDynBlockRefAtt(BlockReference pBlkRef, ref List<CAttrib> attribList)
		{
			// Adds each named dynamic property of the reference to attribList as a CAttrib, or
			// re-initialises an existing entry with that name. Returns false for a reference that
			// is not dynamic, for null input, or on error.
			if (pBlkRef == null || attribList == null || !IsDynamicBlock(pBlkRef))
				return false;

			try
			{
				using (var properties = pBlkRef.DynamicBlockReferencePropertyCollection)
				{
					foreach (DynamicBlockReferenceProperty item in properties)
					{
						if (item == null || String.IsNullOrEmpty(item.PropertyName))
							continue;
						CAttrib pAtt = GetAttrib(attribList, item.PropertyName);
						if (pAtt == null)
							attribList.Add(new CAttrib(item));
						else
							pAtt.Init(item);
					}
				}

				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetDynBlockRefAtt");
			}
			return false;
		}

		/// <summary>
		/// Adds the reference's dynamic properties to pBlock's attribute list and returns the same
		/// block object.
		/// </summary>
		public static CBlock DynBlockRef2BlockObj(BlockReference pBlkRef, ref CBlock pBlock)
		{
			if (pBlkRef != null && pBlock != null)
			{
				GetDynBlockRefAtt(pBlkRef, ref pBlock.pAtribList);
			}
			return pBlock;
		}

		public static string GetBlockName(BlockTableRecord pBlockRec)
		{
			if (pBlockRec == null)
				return "";
			return pBlockRec.Name;
		}

		/// <summary>
		/// Gives null for null input or when the CAttrib constructor throws.
		/// </summary>
		public static CAttrib AttribDef2AttribObj(AttributeDefinition pDef)
		{
			if (pDef == null)
				return null;
			try
			{
				return new CAttrib(pDef);
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "AttribDef2AttribObj");
			}

			return null;
		}

		/// <summary>
		/// Načte mozne atributy bloku a informace o omezeni na textovou delku
		/// </summary>
		/// <param name="trans"></param>
		/// <param name="pBTR"></param>
		/// <param name="pAtribList"></param>
		/// <param name="pScanInfo"></param>
		/// <returns></returns>
		public static int LoadAttributeDefinition(Transaction trans, BlockTableRecord pBTR, ref List<CAttrib> pAtribList, CScanDbInfo pScanInfo)
		{
			// Merges a record's attribute definitions into pAtribList in its own transaction on
			// the record's database. A missing tag is added when ReadAtrib is set and the
			// definition is not constant or constants are wanted. Every matched entry gets the
			// prompt, the constant value, and, with ReadAttDefinition, a CAttrib of its
			// definition. Returns 1 on success and 0 on null input or error.
			try
			{
				if (pBTR == null || pBTR.Database == null)
					return 0;

				using (Transaction tr = pBTR.Database.TransactionManager.StartTransaction())
				{
					List<AttributeDefinition> listAtt = GetAttributeDefinitions(tr, pBTR);

					CAttrib pAttrib;
					foreach (AttributeDefinition attDef in listAtt)
					{
						if (attDef == null || string.IsNullOrEmpty(attDef.Tag))
							continue;

						pAttrib = acadUtil.GetAttrib(pAtribList, attDef.Tag);

						if (pScanInfo.ReadAtrib == true && (pScanInfo.ReadConstAttrib || !attDef.Constant))
						{
							if (pAttrib == null)
							{
								pAttrib = new CAttrib(attDef);
								pAtribList.Add(pAttrib);
							}
						}

						if (pAttrib != null)
						{
							pAttrib.prompt = attDef.Prompt;
							if (attDef.Constant)
							{
								pAttrib.entType = EntType.ConstantAttribute;
								pAttrib.textString = attDef.TextString;
								pAttrib.oValue = pAttrib.textString;
								pAttrib.isEmpty = string.IsNullOrEmpty(pAttrib.textString);
							}
							if (pScanInfo.ReadAttDefinition)
								pAttrib.definition = AttribDef2AttribObj(attDef);

						}

					}
					ClearList(listAtt);
				}
				return 1;
			}
			catch (System.Exception ex)
			{
				gc.DebugErrorLog(ex, "LoadAttributeDefinition");
			}
			return 0;
		}

		/// <summary>
		/// Opens the reference's block record with openErased true and disposes it when done; the
		/// definitions found stay open in tr.
		/// </summary>
		public static List<AttributeDefinition> GetAttributeDefinitions(Transaction tr, BlockReference pRef)
		{
			List<AttributeDefinition> cRet = new List<AttributeDefinition>();
			if (pRef != null)
				using (BlockTableRecord pBlockRec = (BlockTableRecord)tr.GetObject(pRef.BlockTableRecord, OpenMode.ForRead, true, true))
				{
					cRet = acadUtil.GetAttributeDefinitions(tr, pBlockRec);
				}

			return cRet;
		}
		/// <summary>
		/// Vraci seznam atrinutu bloku
		/// </summary>
		/// <param name="trans"></param>
		/// <param name="pBlockRec"></param>
		/// <returns></returns>
		public static List<AttributeDefinition> GetAttributeDefinitions(Transaction trans, BlockTableRecord pBlockRec)
		{
			// The type check is exact, so only objects whose type is AttributeDefinition itself
			// are returned. The definitions belong to trans and are released with ClearList.
			List<AttributeDefinition> list = new List<AttributeDefinition>();
			if (pBlockRec == null)
				return list;
			try
			{
				BlockTableRecordEnumerator it = pBlockRec.GetEnumerator();
				while (it.MoveNext())
				{
					DBObject dbo = trans.GetObject(it.Current, OpenMode.ForRead, false, true);
					if (dbo != null && dbo.GetType() == typeof(AttributeDefinition))
						list.Add((AttributeDefinition)dbo);
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetAttributeDefinitions");
			}
			return list;
		}

		/// <summary>
		/// Returns the first reference whose tag matches by su.Equals, or null. A null list throws
		/// inside the try, is logged, and also gives null.
		/// </summary>
		public static AttributeReference FindAttributeReference(List<AttributeReference> listAtt, string strTag)
		{
			try
			{
				foreach (AttributeReference attRef in listAtt)
				{
					if (attRef == null) continue;
					if (su.Equals(attRef.Tag, strTag))
					{
						return attRef;
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetAttributeReference-Tag " + strTag);
			}
			return null;
		}

		/// <summary>
		/// Opens every attribute of the reference in tr, skipping null ids. The caller owns the
		/// list and releases it with ClearList.
		/// </summary>
		public static List<AttributeReference> GetAttributeReferences(Transaction tr, BlockReference pBRef)
		{
			List<AttributeReference> listAttributeReference = new List<AttributeReference>();
			if (pBRef == null || pBRef.AttributeCollection == null || pBRef.Database == null)
				return listAttributeReference;
			try
			{
				AttributeReference pAttRef;
				foreach (ObjectId objId in pBRef.AttributeCollection)
				{
					if (objId.IsNull == true) continue;
					pAttRef = tr.GetObject(objId, OpenMode.ForRead, false, true) as AttributeReference;
					if (pAttRef != null)
						listAttributeReference.Add(pAttRef);
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetAttributeReference");
			}
			return listAttributeReference;
		}

		/// <summary>
		/// Finds the dynamic property by name, ignoring case, and sets it from strPropertyValue
		/// converted to the type of its current value. Returns true when the property exists and is
		/// writable, including when its text already matches; returns false when it is missing,
		/// read-only or on error. An eInvalidInput rejection shows a warning with the new value,
		/// the property name and the old value.
		/// </summary>
		public static bool SetDynBlockProperty(Transaction trans, BlockReference pBlkRef, string strPropertyName, ref string strPropertyValue)
		{
			if (pBlkRef == null || !IsDynamicBlock(pBlkRef))
				return false;

			string strOrig = "";
			try
			{
				using (DynamicBlockReferencePropertyCollection props = pBlkRef.DynamicBlockReferencePropertyCollection)
				{
					if (props == null)
					{
						gc.DebugMsg(" !!! SetDynBlockRefAtt DynamicBlockReferencePropertyCollection=null !!!");
						return false;
					}
					if (props.IsDisposed)
						return false;

					DynamicBlockReferenceProperty prop;
					foreach (object obj in props)
					{
						if (obj == null)
						{
							gc.DebugMsg("  SetDynBlockRefAtt prop == null ");
							continue;
						}


						prop = obj as DynamicBlockReferenceProperty;
						if (prop == null)
						{
							gc.DebugMsg("  SetDynBlockRefAtt prop == null ");
							continue;
						}
						if (strPropertyName.Equals(prop.PropertyName, StringComparison.InvariantCultureIgnoreCase))
						{
							if (prop.ReadOnly) return false;
							if (prop.Value == null)
								strOrig = "null";
							else
								strOrig = prop.Value.ToString();

							if (!strOrig.Equals(strPropertyValue))
							{
								prop.Value = su.String2Value(strPropertyValue, prop.Value.GetType());
							}
							return true;
						}
					}
				}
				return false;
			}
			catch (System.Exception ex)
			{
				if (ex.Message.Contains("eInvalidInput"))
				{
					su.MessageWarning(string.Format(gc.S("is_invalid_input_for_property_3"), strPropertyValue, strPropertyName, strOrig));
				}
				else
					gc.DebugErrorLog(ex, "SetDynBlockProperty");
			}
			return false;
		}
		/// <summary>
		/// FormulaLayout renames the entity's layout but never Model, and FormulaLayer moves the
		/// entity to another layer. FormulaBlockName renames its block definition, FormulaScale
		/// sets a uniform scale, and any other key is tried as a dynamic property. strValue returns
		/// the value read back. On success the drawing is flagged as changed, and every change
		/// except layer and dynamic property changes goes to dbUtil.ChangedField.
		/// </summary>
		public static bool SetProperty(Transaction trans, Entity pEnt, string strTag, ref string strValue)
		{
			if (trans == null || pEnt == null)
				return false;

			BlockReference pRef = pEnt as BlockReference;

			string oldValue = strValue;
			bool bRet = false;
			bool bChange = true;

			if (su.Equals(acad.FormulaLayout, strTag))
			{
				oldValue = acadUtil.GetLayoutName(trans, pEnt);
				if (string.IsNullOrEmpty(oldValue) || oldValue == strValue)
					return false;
				if (su.Equals("Model", oldValue))
					return false;

				bRet = acadUtil.RenameLayout(trans, pEnt.Database, oldValue, strValue);
				strValue = acadUtil.GetLayoutName(trans, pEnt);
			}
			else if (su.Equals(acad.FormulaLayer, strTag))
			{
				oldValue = pEnt.Layer;
				if (string.IsNullOrEmpty(oldValue) || oldValue == strValue)
					return false;

				bRet = acadUtil.SetLayer(pEnt, strValue);
				strValue = pEnt.Layer;
				bChange = false;
			}
			else if (su.Equals(acad.FormulaBlockName, strTag))
			{
				oldValue = acadUtil.GetBlockName(trans, pRef);
				if (oldValue.Equals(strValue) || pRef == null)
					return false;
				bRet = acadUtil.SetBlockName(trans, pRef, strValue);
				strValue = acadUtil.GetBlockName(trans, pRef);
			}
			else if (su.Equals(acad.FormulaScale, strTag))
			{
				// Only the scale branch opens the entity for write here; the other branches open
				// whatever they change themselves.
				if (!acad.UpgradeOpen(pEnt)) return false;

				if (pRef != null)
				{
					bRet = acadUtil.SetScale(pRef, su.String2Double(strValue));
					strValue = su.Double2String(pRef.ScaleFactors[0]);
				}

			}
			else if (pRef != null)
			{
				bRet = acadUtil.SetDynBlockProperty(trans, pRef, strTag, ref strValue);
				bChange = false;
			}

			if (bRet)
			{
				acad.ExtDwgChanged(pEnt.Database);
				if (bChange)
					dbUtil.ChangedField(acad.GetFileName(pEnt.Database), acad.ObjectId2Handle(pEnt.ObjectId), strTag, oldValue, strValue);
			}

			return bRet;
		}

		/// <summary>
		/// Returns the first definition whose tag matches by su.Equals, or null. A null list is
		/// logged and also gives null.
		/// </summary>
		public static AttributeDefinition FindAttributeDefinition(List<AttributeDefinition> listAtt, string strTag)
		{
			try
			{
				foreach (AttributeDefinition attDef in listAtt)
				{
					if (attDef == null) continue;
					if (su.Equals(attDef.Tag, strTag))
					{
						return attDef;
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetAttributeDefinition-Tag " + strTag);
			}
			return null;
		}

		/// <summary>
		/// The matching definition's id is taken before ClearList disposes the list, and the
		/// definition is then opened again, so the returned object is not one of the disposed
		/// wrappers.
		/// </summary>
		public static AttributeDefinition GetAttributeDefinition(Transaction tr, BlockReference pBRef, string strTag)
		{
			List<AttributeDefinition> listAD = GetAttributeDefinitions(tr, pBRef);
			AttributeDefinition attDef = FindAttributeDefinition(listAD, strTag);
			ObjectId attDefId = ObjectId.Null;
			if (attDef != null)
				attDefId = attDef.ObjectId;
			ClearList(listAD);
			if (attDefId.IsNull) return null;

			attDef = tr.GetObject(attDefId, OpenMode.ForRead, false, true) as AttributeDefinition;

			return attDef;
		}

		/// <summary>
		/// Returns the first attribute reference with the tag. Non-matching wrappers are disposed
		/// as the loop passes them, so only the returned object stays open for the caller.
		/// </summary>
		public static AttributeReference GetAttributeReference(Transaction trans, BlockReference pBRef, string strTag)
		{
			if (pBRef == null || pBRef.AttributeCollection == null)
				return null;
			try
			{
				// iterate through the AttributeCollection
				System.Collections.IEnumerator ie = pBRef.AttributeCollection.GetEnumerator();
				while (ie.MoveNext())
				{
					DBObject oAttr = trans.GetObject((ObjectId)ie.Current, OpenMode.ForRead, false, true);
					AttributeReference pAttRef = oAttr as AttributeReference;
					if (pAttRef != null && su.Equals(strTag, pAttRef.Tag))
					{
						return pAttRef;
					}
					if (oAttr != null && !oAttr.IsDisposed)
						oAttr.Dispose();
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetAttributeReference1");
			}

			return null;
		}

		/// <summary>
		/// Returns the registered CExtDWG for an xref definition, or creates and registers one,
		/// then fills its path, name, parent database, status and unload flag. The database comes
		/// from the definition when possible; otherwise the path is resolved and opened.
		/// isXrefAutoOpened is true only when the definition itself supplied the database.
		/// </summary>
		public static CExtDWG GetXrefDwg(BlockTableRecord blkDef)
		{
			try
			{
				if (blkDef == null || (!blkDef.IsFromExternalReference && !blkDef.IsFromOverlayReference))
					return null;

				bool bAutoOpenned = false;
				Database dbXref = null;
				try
				{
					dbXref = blkDef.GetXrefDatabase(true);		//true = pro otevreni externich odkazu
					gc.DebugMsg("\n  pDbXref1 = " + (dbXref == null ? "null" : acad.GetFileName(dbXref)));
				}
				catch (System.Exception ex)
				{
					gc.DebugErrorLog(ex, "GetXrefDwg BTR1 ");
				}

				if (dbXref == null)
				{
					try
					{
						dbXref = blkDef.GetXrefDatabase(false);		//false = vratit null, pokud neexistuje
					}
					catch (System.Exception ex)
					{
						gc.DebugErrorLog(ex, "GetXrefDwg BTR2 ");
					}
					gc.DebugMsg("\n false =>  pDbXref = " + (dbXref == null ? "null" : acad.GetFileName(dbXref)));
				}
				if (dbXref != null) bAutoOpenned = true;

				gc.DebugMsg("\n blkDef.Database = " + (blkDef.Database == null ? "null" : acad.GetFileName(blkDef.Database))
							 + " blkDef.PathName = " + blkDef.PathName
							 + " blkDef.Name = " + blkDef.Name
							 + " blkDef.XrefStatus = " + blkDef.XrefStatus.ToString()
							 + " blkDef.IsUnloaded = " + blkDef.IsUnloaded.ToString());

				string strXrefPath = blkDef.PathName;

				// A stored path that does not exist is replaced by the same file name in the
				// folder of the host drawing.
				if (!File.Exists(strXrefPath) && blkDef.Database != null)
				{
					strXrefPath = su.GetDirectoryName(acad.GetFileName(blkDef.Database)) + "\\" + Path.GetFileName(blkDef.PathName);
					gc.DebugMsg("\n => strXrefPath = " + strXrefPath);
				}
				CExtDWG pExt = acad.ExtDwgGet(strXrefPath);
				// A database is opened from the path only when the path is not registered and the
				// definition supplied none; if that open fails, null is returned.
				if (pExt == null && dbXref == null)
				{
					dbXref = acad.GetDatabase(strXrefPath, false);
					gc.DebugMsg("\n false => po GetDatabase  pDbXref = " + (dbXref == null ? "null /" + strXrefPath + "/" : acad.GetFileName(dbXref)));
					if (dbXref == null)
						return null;
					pExt = acad.ExtDwgGet(dbXref);
				}

				if (pExt == null)
				{
					gc.DebugMsg("\n XREF OTVORIM 2.X!!!" + strXrefPath);
					pExt = new CExtDWG(dbXref);
					acad.ExtDwgAdd(pExt);
				}
				else
				{
					gc.DebugMsg("\n XREF is opened " + strXrefPath);
					gc.DebugMsg(" pExt.XrefName=" + pExt.XrefName);
				}
				pExt.XrefPath = strXrefPath;
				pExt.XrefName = blkDef.Name;
				gc.DebugMsg("\n CExtDWG AS XREF " + strXrefPath + " pExt.XrefName=" + pExt.XrefName);
				pExt.parentDB = blkDef.Database;
				pExt.XrefStatus = blkDef.XrefStatus;
				pExt.isUnloaded = blkDef.IsUnloaded;
				pExt.isXrefAutoOpened = bAutoOpenned;

				return pExt;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetXrefDwg BTR");
			}
			return null;
		}

		/// <summary>
		/// Collects CExtDWG entries for xref references in model space only, so xrefs attached in
		/// paper space are not listed. Returns null for a null database.
		/// </summary>
		public static List<CExtDWG> GetXrefDwgList(Database db)
		{
			if (db == null)
				return null;

			List<CExtDWG> listExt = new List<CExtDWG>();
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				try
				{
					BlockTable bTable = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForRead);
					foreach (ObjectId objId in (BlockTableRecord)tr.GetObject(bTable[BlockTableRecord.ModelSpace], OpenMode.ForRead))
					{
						BlockReference pRef = tr.GetObject(objId, OpenMode.ForRead, false, true) as BlockReference;
						if (pRef == null) continue;
						CExtDWG pExt =
							acadUtil.GetXrefDwg((BlockTableRecord)tr.GetObject(pRef.BlockTableRecord, OpenMode.ForRead));
						if (pExt != null)
							listExt.Add(pExt);
					}
					tr.Commit();
				}
				catch (System.Exception ex)
				{
					gc.DebugError(ex, "GetXrefDwgList DB");
				}
			}

			return listExt;
		}

		/// <summary>
		/// Vraci XData pro pozadovanou aplikaci
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="objId"></param>
		/// <param name="strApp"></param>
		/// <returns></returns>
		public static ResultBuffer GetXData(Transaction tr, ObjectId objId, string strApp)
		{
			// Returns the xdata of strApp, or all xdata of the object when that application has
			// none. The using block disposes the transaction passed in, so the caller cannot use
			// tr after this call. The returned buffer is the caller's to dispose.
			ResultBuffer rb = null;
			try
			{
				using (tr)
				{
					DBObject obj = tr.GetObject(objId, OpenMode.ForRead, true, true);
					rb = obj.GetXDataForApplication(strApp);
					if (rb == null)
						rb = obj.XData;
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetXData");
			}
			return rb;
		}

		/// <summary>
		/// Returns the first ExtendedDataHandle value under strRegap as a number, or 0 when there
		/// is none. Unlike Xdata2Handle, plain Handle codes are not considered here.
		/// </summary>
		public static long GetXDataHandle(DBObject obj, string strRegap)
		{
			try
			{
				ResultBuffer xData = obj.GetXDataForApplication(strRegap);
				if (xData == null) return 0;

				long lHandle = 0;
				ResultBufferEnumerator rbEnum = xData.GetEnumerator();
				while (rbEnum.MoveNext())
				{
					TypedValue tVal = rbEnum.Current;
					if (tVal.TypeCode == (int)DxfCode.ExtendedDataHandle)
					{
						lHandle = acadUtil.ObjectHandle2Long(tVal.Value);
						break;
					}
				}

				xData.Dispose();
				return lHandle;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetXDataHandle");
			}
			return 0;
		}

		/// <summary>
		/// Same lookup by id through GetXData, which disposes tr and falls back to all of the
		/// object's xdata when strRegap has none.
		/// </summary>
		public static long GetXDataHandle(Transaction tr, ObjectId objId, string strRegap)
		{
			ResultBuffer xData = acadUtil.GetXData(tr, objId, strRegap);
			if (xData == null) return 0;

			long lHandle = 0;
			ResultBufferEnumerator rbEnum = xData.GetEnumerator();
			while (rbEnum.MoveNext())
			{
				TypedValue tVal = rbEnum.Current;
				if (tVal.TypeCode == (int)DxfCode.ExtendedDataHandle)
				{
					lHandle = acadUtil.ObjectHandle2Long(tVal.Value);
					break;
				}
			}

			xData.Dispose();
			return lHandle;
		}

		/// <summary>
		/// Registers the regapp and stores the handle on the object, which must be openable for
		/// write. Returns false for a null object, a failed upgrade, or an error.
		/// </summary>
		public static bool SetXDataHandle(DBObject obj, string strRegap, long lHandle)
		{
			if (obj == null)
				return false;

			try
			{
				if (!acad.UpgradeOpen(obj))
					return false;

				AddRegAppTableRecord(obj.Database, strRegap);

				// The marker xdata is exactly the regapp name followed by one handle,
				// replacing any existing xdata.
				ResultBuffer rb = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, strRegap), new TypedValue((int)DxfCode.ExtendedDataHandle, new Handle(lHandle)));

				obj.XData = rb;
				rb.Dispose();

				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "SetXData");
			}

			return false;
		}

		/// <summary>
		/// Saves the thumbnail of each named view of a file as a PNG named after the drawing and
		/// the view, in a fixed folder. A failure on one view is logged and the remaining views
		/// continue.
		/// </summary>
		public static void ListViews(string sFile)
		{
			su.MessageInfo("test View Thumbnails...");

			try
			{
				Database db = acad.GetDatabase(sFile);
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					using (ViewTable vt = (ViewTable)tr.GetObject(db.ViewTableId, OpenMode.ForRead))
					{
						foreach (ObjectId id in vt)
						{
							ViewTableRecord vtr = (ViewTableRecord)tr.GetObject(id, OpenMode.ForRead);
							try
							{
								if (vtr != null && vtr.Thumbnail != null)
								{
									string sViewFile = "c:\\temp\\" + su.GetFileNameWithoutExtension(acad.GetFileName(db))
										+ "_" + vtr.Name;
									vtr.Thumbnail.Save(sViewFile + ".png", System.Drawing.Imaging.ImageFormat.Png);
								}
							}
							catch (System.Exception ex)
							{
								gc.DebugErrorLog(ex, "listViews-ThumbNail");
							}
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "listViews");
			}
		}

		/// <summary>
		/// Lists the names of all registered applications of db. A failure is logged and the names
		/// read so far are returned.
		/// </summary>
		public static List<String> GetRegApps(Database db)
		{
			gc.DebugMsg("GetRegApps");
			List<string> cRet = new List<String>();
			try
			{
				using (Transaction tr = db.TransactionManager.StartTransaction())
				{
					RegAppTable rat = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
					foreach (ObjectId oidRA in rat)
					{
						using (DBObject obj = tr.GetObject(oidRA, OpenMode.ForRead, false))
						{
							SymbolTableRecord regApp = obj as SymbolTableRecord;
							if (regApp != null)
								cRet.Add(regApp.Name);
						}
					}
				}
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "GetRegApps");
			}

			return cRet;
		}

		/// <summary>
		/// Prida RegApp do RegAppTableRecord
		/// </summary>
		/// <param name="db"></param>
		/// <param name="regAppName"></param>
		/// <returns></returns>
		private static bool AddRegAppTableRecord(Database db, string regAppName)
		{
			// Registers regAppName in its own transaction, which is committed only when the name
			// was missing; xdata under that name can then be written. Returns true also when the
			// name already existed.
			try
			{
				using (Transaction trans = db.TransactionManager.StartTransaction())
				{
					RegAppTable regAppTbl = (RegAppTable)trans.GetObject(db.RegAppTableId, OpenMode.ForRead, false);
					if (!regAppTbl.Has(regAppName))
					{
						regAppTbl.UpgradeOpen();
						RegAppTableRecord regAppTblRec = new RegAppTableRecord();
						regAppTblRec.Name = regAppName;
						regAppTbl.Add(regAppTblRec);
						trans.AddNewlyCreatedDBObject(regAppTblRec, true);
						trans.Commit();
					}
				}
				return true;
			}
			catch (System.Exception ex)
			{
				gc.DebugError(ex, "AddRegAppTableRecord");
			}

			return false;
		}
		#endregion
	}
}
