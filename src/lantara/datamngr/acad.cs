/*
 * Manages drawings for a BricsCAD plug-in: it finds open documents, activates them, and reads
 * drawings that are not open into side databases. Those side databases live in a bounded,
 * oldest-first list of CExtDWG entries, which all ExtDwg methods share together with m_iMaxExtDWG.
 * GetDatabase looks in a fixed order: the current document, then the open documents, then the
 * tracked list, and only then does it read the file and add it. Adding past the maximum saves the
 * oldest entry if it has changed, disposes it and drops it. ExtDwgClear and ExtDwgQuitAll empty
 * the whole list, the first saving changes and the second not. Smaller helpers convert handles to
 * object ids, split xref-style paths and supply fixed formula names.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using BricscadApp;
using BricscadDb;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using BApplication = Bricscad.ApplicationServices.Application;

namespace lantara.datamngr
{
    /// <summary>
    /// Holds only static members, so the external-drawing list and its limit are shared by every
    /// caller in the process.
    /// </summary>
    class acad
    {
        /// <summary>
        /// The getter replaces any stored value below 5, including the initial 0, with 20 and keeps
        /// it. The setter ignores values of 5 or less. For example, setting 3 changes nothing, and
        /// the first read then returns 20.
        /// </summary>
        public static int ExtDwgMaximum
        {
            get
            {
                if (m_iMaxExtDWG < 5)
                    m_iMaxExtDWG = 20;
                return m_iMaxExtDWG;
            }
            set
            {
                if(value > 5)
                    m_iMaxExtDWG = value;
            }
        }

        /// <summary>
        /// Disposes pDb only when isXrefAutoOpened is false, so databases flagged as auto-opened
        /// xrefs are left alive. A null or already disposed database only produces a debug message.
        /// Exceptions are logged rather than thrown.
        /// </summary>
        public static void DisposeDb(bool isXrefAutoOpened, Database pDb)
        {
            if (pDb == null)
            {
                gc.DebugMsg("DisposeDb pDb == null ");
                return;
            }
            if (pDb.IsDisposed)
            {
                gc.DebugMsg("DisposeDb IsDisposed ");
                return;
            }
            
            try
            {
                gc.DebugMsg("DisposeDb " + GetFileName(pDb)+ " pDb.IsDisposed=" + pDb.IsDisposed.ToString());
                if (!isXrefAutoOpened)
                {
                    if (!pDb.IsDisposed)
                        pDb.Dispose();
                }
                gc.DebugMsg(" => IsDisposed=" + pDb.IsDisposed.ToString());
                // The full collection and the wait for finalizers run even when the database was
                // not disposed, so every call blocks until pending finalizers finish.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch(Exception ex)
            {
                gc.DebugError(ex, "DisposeDB ");                
            }
        }

        /// <summary>
        /// Gives the path used as the key for tracked drawings. It returns "" for a null or
        /// disposed database. A Filename with a ".dwg" extension (checked with su.Equals) is
        /// returned as is. Any other Filename is looked up among the open documents by database
        /// reference or equal Filename, and that document's Name is returned. The raw Filename is
        /// the fallback when nothing matches or the lookup throws.
        /// </summary>
        public static string GetFileName(Database pDb)
        {
            if (pDb == null || pDb.IsDisposed)
                return "";
            try
            {
                if (su.Equals(System.IO.Path.GetExtension(pDb.Filename), ".dwg"))
                    return pDb.Filename;
                                             
                System.Collections.IEnumerator docEnumerator = BApplication.DocumentManager.GetEnumerator();
                while (docEnumerator.MoveNext())
                {
                    Document doc = (Document)docEnumerator.Current;
                    if ((doc == null) || (doc.Database == null))
                        continue;

                    if(doc.Database == pDb || su.Equals(pDb.Filename, doc.Database.Filename))
                        return doc.Name;
                }
                return pDb.Filename;
            }
            catch(Exception ex)
            {
                gc.DebugError(ex, "GetFileName");                
            }           
            return pDb.Filename;
        }

        /// <summary>
        /// Ordered oldest first: index 0 is the entry evicted by ExtDwgAdd(Database) when the list
        /// is full.
        /// </summary>
        private static List<CExtDWG> listExtDWG = new List<CExtDWG>();
        /// <summary>
        /// Stays 0 until ExtDwgMaximum is read or set, and is read only through that property.
        /// </summary>
        private static int m_iMaxExtDWG = 0;

        /// <summary>
        /// Returns false and leaves the database alive when it is null or disposed, open as a
        /// document, or tracked with unsaved changes. A tracked unchanged entry is disposed through
        /// DisposeDb with its xref flag and removed from the list. An untracked database is
        /// disposed directly. True means the disposal path completed, and an exception gives false.
        /// </summary>
        public static bool Dispose(Database pDb)
        {
            if (pDb == null || pDb.IsDisposed)
                return false;
            try
            {
                // GetOpenedDocument also matches by Filename, so a separate database for a file
                // that is open as a document is kept as well.
                if (GetOpenedDocument(pDb) != null)
                    return false;

                CExtDWG pExt = ExtDwgGet(pDb);
                if (pExt != null)
                {
                    if (pExt.Changed)
                        return false;
                    gc.DebugMsg("pExt.Database.Dispose: " + GetFileName(pDb));
                    DisposeDb(pExt.isXrefAutoOpened, pExt.Database);
                    listExtDWG.Remove(pExt);

                    // Hides the external-drawing button once the last tracked drawing is gone.
                    if (listExtDWG.Count == 0 && gc.DmForm != null)
                        gc.DmForm.VisibleButExternalDwg = false;
                }
                else
                {
                    gc.DebugMsg("test - WITH Dispose db: " + GetFileName(pDb));
                    pDb.Dispose();
                }
                return true;
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "Dispose DB ");                
            }
            return false;
        }

        /// <summary>
        /// Appends with no duplicate check and no size limit, since the limit is enforced only by
        /// ExtDwgAdd(Database). Returns the new count, or -1 for null, and shows the
        /// external-drawing button.
        /// </summary>
        public static int ExtDwgAdd(CExtDWG pExt)
        {
            if (pExt == null)
                return -1;
            gc.DebugMsg("ExtDwgAdd " + GetFileName(pExt.Database) + "  IsXref=" + pExt.IsXref.ToString());
            listExtDWG.Add(pExt);
            if(gc.DmForm != null)
                gc.DmForm.VisibleButExternalDwg = true;
            return listExtDWG.Count;
        }

        /// <summary>
        /// Returns the existing entry when pDb, or another database for the same file, is already
        /// tracked. Otherwise it makes room and wraps pDb in a new entry. For example, with the
        /// maximum at 20 and 20 entries, adding one more evicts index 0 first, so the count stays
        /// at 20.
        /// </summary>
        public static CExtDWG ExtDwgAdd(Database pDb)
        {
            CExtDWG ret = ExtDwgGet(pDb);
            try
            {
                if (ret == null)
                {
                    if (acad.ExtDwgMaximum <= listExtDWG.Count)
                    {
                        if (listExtDWG[0].Changed)
                        {
                            // Saves the evicted drawing with the confirmation prompt. After a
                            // successful save the NoConfirmExternalSaving option is turned on, so
                            // later prompted saves in ExtDwgSave and ExtDwgClear no longer ask.
                            if (ExtDwgSave(listExtDWG[0], true))
                                if(!Option.GetLastBool("NoConfirmExternalSaving"))
                                    Option.SetLast("NoConfirmExternalSaving", true);
                        }
                        gc.DebugMsg("FIRST OUT " + GetFileName(listExtDWG[0].Database));
                        DisposeDb(listExtDWG[0].isXrefAutoOpened, listExtDWG[0].Database);
                        // The oldest entry is disposed and removed whether or not its save ran or
                        // succeeded.
                        listExtDWG.RemoveAt(0);
                    }
                    ret = new CExtDWG(pDb);
                    ExtDwgAdd(ret);

                }
                else
                    gc.DebugMsg("ExtDwgAdd " + GetFileName(ret.Database) + " pDb=" + GetFileName(pDb));
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgAdd");
            }
            return ret;
        }

        /// <summary>
        /// Lists tracked file names in list order and appends "*" to changed ones. A duplicate name
        /// is only logged and still added. An entry that is null or has no database makes the
        /// method clear the whole list through ExtDwgClear, which may prompt and save, and then
        /// return an empty list.
        /// </summary>
        public static List<string> ExtDwgGetList()
        {
            List<string> list = new List<string>();
            try
            {
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt != null && pExt.Database != null)
                    {
                        if (list.Contains(GetFileName(pExt.Database)))
                            gc.DebugMsg("!!!!!!!!!!!!\n!!! ExtDwgGetList duplicitne otvoreny subor " + GetFileName(pExt.Database));
                        list.Add(GetFileName(pExt.Database) + (pExt.Changed ? "*" : ""));
                    }
                    else
                    {
                        gc.DebugMsg("!!!!!!!!!!!!\n\n!!! ExtDwgGetList pExt.Database == null ");
                        ExtDwgClear();
                        list.Clear();
                        return list;
                    }
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgGetList");
            }
            return list;
        }

        /// <summary>
        /// Checks database references first, then file names through ExtDwgGet(string), so a
        /// different Database object for a tracked file also counts as external.
        /// </summary>
        public static bool IsExternal(Database pDb)
        {
            if (pDb == null)
                return false;
            try
            {
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt.Database == pDb)
                        return true;	
                }
                
                if (ExtDwgGet(GetFileName(pDb)) != null)
                    return true;
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "IsExternal");
            }
            return false;
        }
        /// <summary>
        /// Matches by reference first. If enumeration throws, the whole list is cleared and null is
        /// returned. The name-based fallback can return an entry holding a different Database
        /// object than pDb, and ExtDwgAdd and ExtDwgChanged then act on that entry.
        /// </summary>
        public static CExtDWG ExtDwgGet(Database pDb)
        {
            if (pDb == null || pDb.IsDisposed)
                return null;
            try
            {
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt.Database == pDb)
                        return pExt;
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgGet");
                ExtDwgClear();                
                return null;
            }            
            CExtDWG ret = ExtDwgGet(GetFileName(pDb));
            if (ret != null)
                gc.DebugMsg("!!! POZOR ExtDwgGet(db) je pre " + GetFileName(pDb));
            return ret;
        }

        /// <summary>
        /// Scans in order and compares sFile with the resolved name from GetFileName, not the raw
        /// Filename. The first entry with a missing or disposed database stops the scan, clears all
        /// tracked drawings and gives null.
        /// </summary>
        public static CExtDWG ExtDwgGet(string sFile)
        {
            try
            {
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt == null || pExt.Database == null || pExt.Database.IsDisposed)
                    {
                        if (pExt.Database == null)
                            gc.DebugMsg("!!!!!!!!!!!!\n\n!!! ExtDwgGet pExt.Database == null ");
                        else if (pExt.Database.IsDisposed)
                            gc.DebugMsg("\n!!!!!!!!!!!!!! ExtDwgGet pExt.Database.IsDisposed !!!!!!!!!!!!!!!!\n");
                        ExtDwgClear();
                        return null;
                    }
                    if (su.Equals(sFile, GetFileName(pExt.Database)))
                        return pExt;
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgGet");
            }
            return null;
        }

        /// <summary>
        /// Gives the tracked database for a resolved file name, or null when it is untracked.
        /// </summary>
        public static Database ExtDwgDatabaseGet(string sFile)
        {
            try
            {
                CExtDWG ext = ExtDwgGet(sFile);
                if (ext != null)
                    return ext.Database;
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgDatabaseGet");
            }
            return null;
        }
        /// <summary>
        /// Sets the Changed flag. That flag makes Dispose keep the database, and it makes eviction
        /// and ExtDwgClear save it. Returns false for databases that are not tracked.
        /// </summary>
        public static bool ExtDwgChanged(Database pDb)
        {
            CExtDWG pExt = ExtDwgGet(pDb);
            if (pExt != null)
            {
                pExt.Changed = true;                
                return true;
            }
            return false;
        }

        /// <summary>
        /// Asks once, then disposes every tracked drawing without saving. If the user declines, it
        /// returns false and leaves the list untouched. It returns true at once when nothing is
        /// tracked.
        /// </summary>
        public static bool ExtDwgQuitAll()
        {
            gc.DebugMsg("ExtDwgQuitAll listExtDWG.Count=" + listExtDWG.Count.ToString());
            if (listExtDWG.Count == 0)
                return true;
           
            if(!su.YesNo(gc.S("Quit_opened_external_drawings")))
                return false;
            try
            {
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt.Database != null)
                        DisposeDb(pExt.isXrefAutoOpened, pExt.Database);
                }

            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgQuitAll");
            }
            // The list is emptied even when a disposal threw partway through the loop.
            listExtDWG.Clear();
            if (gc.DmForm != null)
                gc.DmForm.VisibleButExternalDwg = false;
            return true;
        }
        /// <summary>
        /// Counts only entries whose database is live and marked changed.
        /// </summary>
        public static int ExtDwgChangedCount()
        {
            int ret = 0;
            foreach (CExtDWG pExt in listExtDWG)
            {                
                if (pExt != null && pExt.Database != null && !pExt.Database.IsDisposed && pExt.Changed)
                    ret++;
            }
            return ret;
        }

        /// <summary>
        /// Saves changed drawings, disposes all of them, empties the list and always returns true.
        /// A prompt is needed only when changes exist and NoConfirmExternalSaving is off. With two
        /// or more changed drawings, one combined question replaces the per-file prompts, and a No
        /// answer skips every save but still disposes them all. For example, 3 changed drawings
        /// give one prompt showing "3", and a Yes saves each without asking again. With exactly one
        /// change, ExtDwgSave asks itself.
        /// </summary>
        public static bool ExtDwgClear()
        {
            if (listExtDWG.Count == 0)
                return true;
            try
            {
                int iChanged = acad.ExtDwgChangedCount();
                bool bWarning = iChanged > 0 && !Option.GetLastBool("NoConfirmExternalSaving");
                bool bSaveAll = true;
                gc.DebugMsg("ExtDwgClear listExtDWG.Count=" + listExtDWG.Count.ToString() + " iChanged=" + iChanged.ToString() + " bWarning=" + bWarning.ToString());                
                if (bWarning && iChanged > 1)
                {
                    bWarning = false;
                    if (!su.YesNo(string.Format(gc.S("Changes_will_be_written_to_drawings_1"), iChanged.ToString())))                    
                        bSaveAll = false;
                }
                foreach (CExtDWG pExt in listExtDWG)
                {
                    if (pExt != null && pExt.Database != null)
                    {
                        gc.DebugMsg("Ext File = " + GetFileName(pExt.Database) + " Changed=" + pExt.Changed.ToString());
                        if (bSaveAll && pExt.Changed)
                            acad.ExtDwgSave(pExt, bWarning);
                        acad.DisposeDb(pExt.isXrefAutoOpened, pExt.Database);

                    }
                }

            }
            catch(Exception ex)
            {
                gc.DebugError(ex, "ExtDwgClear");
            }
            listExtDWG.Clear();
            if(gc.DmForm != null)
                gc.DmForm.VisibleButExternalDwg = false;
            return true;
        }

        /// <summary>
        /// Returns false without writing for an invalid entry, for an auto-opened xref (after an
        /// info message), and for a file open as a document. It also returns false when the user
        /// declines the prompt, which shows Option.DwgVersion. Otherwise it writes back to the
        /// GetFileName path in that format. It returns true only after SaveAs succeeds.
        /// </summary>
        public static bool ExtDwgSave(CExtDWG pExt, bool bWarning)
        {
            try
            {
                if (pExt == null || pExt.Database == null || pExt.Database.IsDisposed)
                    return false;

                if (pExt.IsXref && pExt.isXrefAutoOpened)
                {
                    su.MessageInfo(string.Format(gc.S("Save_opened_Xref_2"), pExt.XrefPath, GetFileName(pExt.Database)));
                    return false;
                }

                if (pExt.Database != null)
                {
                    if (GetOpenedDocument(GetFileName(pExt.Database)) != null)
                    {
                        gc.DebugMsg("!!!! ExtDwgSave OPENED Document " + GetFileName(pExt.Database));
                        su.MessageInfo(string.Format(gc.S("External_document_is_opened_1"), GetFileName(pExt.Database)));
                        return false;
                    }

                    if (bWarning && !Option.GetLastBool("NoConfirmExternalSaving"))
                    {
                        if (!su.YesNo(string.Format(gc.S("Save_the_changes_into_external_drawing_1") +
                              "\nDWG version: " +
                              Option.DwgVersion.ToString()
                              , GetFileName(pExt.Database))))
                            return false;
                    }
                    // Asks SaveAs to keep the drawing's existing preview image instead of
                    // generating a new one.
                    pExt.Database.RetainOriginalThumbnailBitmap = true;
                    try
                    {
                        pExt.Database.SaveAs(GetFileName(pExt.Database), Option.DwgVersion);                                             
                    }
                    catch (Exception ex)
                    {
                        string strErr;
                        // The message text depends only on whether the exception message contains
                        // "Sharing". Any other failure shows the generic write error with the
                        // exception text.
                        if (ex.Message.Contains("Sharing"))
                            strErr = string.Format(gc.S("File_is_currently_in_use_1"), GetFileName(pExt.Database));                        
                        else
                            strErr = string.Format(gc.S("File_Error_on_writing_2"), GetFileName(pExt.Database), ex.Message);
                        strErr += gc.S("No_changes_will_be_saved");
                                            
                        if (su.YesNo(strErr))
                            return ExtDwgSave(pExt, false);
                        return false;
                    }
                    gc.DebugMsg("ExtDwgSave OK: " + GetFileName(pExt.Database));
                    return true;
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "ExtDwgSave2");
            }
            return false;
        }

        /// <summary>
        /// Returns the lock, or null for a null document or a failed lock. The caller owns the
        /// returned DocumentLock and has to dispose it to release the document.
        /// </summary>
        public static DocumentLock GetDocumentLock(Document pDoc)
        {
            try
            {
                if (pDoc == null)
                    return null;
                return pDoc.LockDocument();
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Only works for databases that belong to an open document. For side databases
        /// GetOpenedDocument finds nothing and null is returned.
        /// </summary>
        public static DocumentLock GetDocumentLock(Database db)
        {                        
            if (db == null)                
                return null;
            try
            {
                return acad.GetDocumentLock(acad.GetOpenedDocument(db));                
            }
            catch
            {
                
            }
            return null;
        }

        /// <summary>
        /// Opens for reading, so a drawing found in this way is not marked as changed.
        /// </summary>
        public static Database GetDatabase(string sFile)
        {
            return GetDatabase(sFile, false);
        }

        /// <summary>
        /// Matches strPath against each document's database Filename or its Name. A match also
        /// becomes the active MDI document through CurrentDocument, so finding a document switches
        /// the view. Exceptions from a single document are skipped.
        /// </summary>
        public static Document GetOpenedDocument(string strPath)
        {
            if (string.IsNullOrEmpty(strPath))
                return null;
            try
            {
                if (BApplication.DocumentManager == null)
                {
                    gc.DebugMsg("GetOpenedDocument(" + strPath + ") Application.DocumentManager == null ");
                    return null;
                }                
                System.Collections.IEnumerator docEnumerator = BApplication.DocumentManager.GetEnumerator();
                while (docEnumerator.MoveNext())
                {
                    try
                    {
                        Document doc = (Document)docEnumerator.Current;
                        if ((doc == null) || (doc.Database == null))
                        {
                            gc.DebugMsg("doc.Database == null");
                            continue;
                        }
                        if (su.Equals(strPath, doc.Database.Filename) || su.Equals(strPath, doc.Name))
                        {
                            CurrentDocument = doc;                            
                            return doc;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "GetOpenedDocument ");
            }
            gc.DebugMsg("GetOpenedDocument(" + strPath + ") == null ");
            return null;
        }

        /// <summary>
        /// Uses the same match as GetOpenedDocument(string) but does not activate the document.
        /// </summary>
        public static bool IsOpenedDocument(string strPath)
        {
            if(string.IsNullOrEmpty(strPath))
                return false;
            try
            {
                if (BApplication.DocumentManager == null)
                    return false;
                System.Collections.IEnumerator docEnumerator = BApplication.DocumentManager.GetEnumerator();
                while (docEnumerator.MoveNext())
                {
                    try
                    {
                        Document doc = (Document)docEnumerator.Current;
                        if ((doc == null) || (doc.Database == null))
                        {
                            gc.DebugMsg("doc.Database == null");
                            continue;
                        }
                        if (su.Equals(strPath, doc.Database.Filename) || su.Equals(strPath, doc.Name))
                            return true;
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "IsOpenedDocument ");
            }
            return false;
        }

        /// <summary>
        /// Matches by database reference, or by document Filename or Name equal to pDb.Filename,
        /// ignoring case under the invariant culture. Unlike the string overload, it does not
        /// activate anything.
        /// </summary>
        public static Document GetOpenedDocument(Database pDb)
        {
            if (pDb == null)
                return null;
            try
            {
                System.Collections.IEnumerator docEnumerator = BApplication.DocumentManager.GetEnumerator();
                while (docEnumerator.MoveNext())
                {
                    Document doc = (Document)docEnumerator.Current;
                    if ((doc == null) || (doc.Database == null))
                        continue;
                    if (doc.Database == pDb || doc.Database.Filename.Equals(pDb.Filename, StringComparison.InvariantCultureIgnoreCase) || doc.Name.Equals(pDb.Filename, StringComparison.InvariantCultureIgnoreCase))
                        return doc;
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "GetOpenedDocument ");
            }
            return null;
        }

        /// <summary>
        /// Normalises xref-style input with GetValidPath, then activates an open document whose
        /// Name equals the path. If none is open and the file exists, it clears all tracked
        /// external drawings and opens the file through the COM Documents collection.
        /// </summary>
        public static Document GetDocument(string _sFile)
        {
            if(string.IsNullOrEmpty(_sFile))
                return null;

            string strPath = GetValidPath(_sFile);
            DocumentCollection docs = BApplication.DocumentManager;
            try
            {
                Document pDocLast = null;

                foreach (Document pDoc in docs)
                {
                    if (pDoc != null && pDoc.Name.Equals(strPath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        try
                        {
                            pDocLast = pDoc;
                            BApplication.DocumentManager.MdiActiveDocument = pDoc;
                            break;
                        }
                        catch(Exception ex)
                        {
                            gc.DebugMsg("GetDocument1 on MdiActiveDocument " + ex.Message);
                            break;
                        }
                    }
                }

                if (pDocLast == null)
                {
                    if (!su.FileExists(strPath))
                        return null;

                    // Every side database is saved or disposed before the drawing opens, including
                    // any that holds this same file.
                    ExtDwgClear();
                    Cursor oldCursor = Cursor.Current;
                    Cursor.Current = Cursors.WaitCursor;
                    AcadApplication aa = BApplication.AcadApplication as AcadApplication;
                    // The false argument opens the drawing for editing rather than read-only.
                    aa.Application.Documents.Open(strPath, false, System.Type.Missing);
                    gc.DebugMsg("aa.Application.Documents.Open: " + strPath);
                    // The result is set only if the newly active document carries the requested
                    // name. Otherwise the method returns null even though a drawing was opened.
                    if (su.Equals(strPath, BApplication.DocumentManager.MdiActiveDocument.Name))
                        pDocLast = BApplication.DocumentManager.MdiActiveDocument;
                    Cursor.Current = oldCursor;
                }
                return pDocLast;
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "GetDocument");
            }
            return null;
        }

        /// <summary>
        /// Gives the format version the file had when it was read, as text.
        /// </summary>
        public static string GetVersion(Database pDb)
        {
            return pDb.OriginalFileVersion.ToString();
        }
        /// <summary>
        /// Works only for files already open as documents, and it activates that document.
        /// Otherwise it returns "".
        /// </summary>
        public static string GetVersion(string sFile)
        {
            Document pDoc = GetOpenedDocument(sFile);
            if (pDoc != null && pDoc.Database != null)
                return GetVersion(pDoc.Database);

            return "";
        }
        /// <summary>
        /// Lookup order: the current document, an open document, a tracked side database, then a
        /// fresh read from disk. When bForWrite is true, a tracked or newly read database is marked
        /// changed, so it is saved when evicted or cleared. A missing file or a failed read gives
        /// null.
        /// </summary>
        public static Database GetDatabase(string _sFile, bool bForWrite)
        {
            // Compares the raw argument with the current document's Name using ordinal ==, before
            // normalising. Xref-style input or a different letter case skips this shortcut.
            if (CurrentFileName == _sFile)
                return CurrentDB;
            string sFile = GetValidPath(_sFile);            
            Database pDb = null;
            try
            {
                Document pDoc = acad.GetOpenedDocument(sFile);
                if (pDoc != null && pDoc.Database != null)
                {
                    // Open documents are returned as is, and bForWrite marks nothing for them.
                    return pDoc.Database;
                }

                pDb = ExtDwgDatabaseGet(sFile);
                if (pDb != null)
                {
                    if (bForWrite)
                        ExtDwgChanged(pDb);
                    return pDb;
                }

                if (!su.FileExists(sFile))
                    return null;

                // Only warns. The file is still read, but a later save may fail.
                if (bForWrite && !su.IsFileWriteEnabled(sFile, false))
                    su.MessageWarning(string.Format(gc.S("File_is_in_use_No_data_will_be_saved_1"), sFile));
                System.Windows.Forms.Cursor oldCursor = System.Windows.Forms.Cursor.Current;
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                gc.DmStatus = sFile + " " + gc.S("file_opening");
                // Creates an empty database without a default drawing and not tied to a document,
                // which ReadDwgFile then fills.
                pDb = new global::Teigha.DatabaseServices.Database(false, true);
                gc.DebugMsg("pred ReadDwgFile pDb.IsDisposed=" + pDb.IsDisposed.ToString());
                try
                {                    
                    // Shares the file for read and write with other processes, allows code-page
                    // conversion and passes an empty password.
                    pDb.ReadDwgFile(sFile, System.IO.FileShare.ReadWrite, true, "");
                    
                    gc.DebugMsg(" OriginalFileVersion=" + pDb.OriginalFileVersion.ToString() +
                        " OriginalFileSavedByVersion=" + pDb.OriginalFileSavedByVersion.ToString() +
                        " LastSavedAsVersion=" + pDb.LastSavedAsVersion.ToString() + 
                        " LastSavedAsMaintenanceVersion=" + pDb.LastSavedAsMaintenanceVersion.ToString() +
                        " LastSavedAsMaintenanceVersion=" + pDb.LastSavedAsMaintenanceVersion.ToString());

                }
                catch (System.Exception ex)
                {
                    gc.DebugError(ex, "ReadDwgFile");
                    gc.DmStatus = "";
                    System.Windows.Forms.Cursor.Current = oldCursor;
                    if (!pDb.IsDisposed)
                        pDb.Dispose();
                    return null;
                }
                
                gc.DebugMsg("po ReadDwgFile ");
                gc.DebugMsg(" => " + sFile);

                gc.DmStatus = "";
                System.Windows.Forms.Cursor.Current = oldCursor;
                // Registering the database can evict and save the oldest tracked drawing.
                ExtDwgAdd(pDb);
                if (bForWrite)
                {
                    ExtDwgChanged(pDb);
                }
            }
            catch (Exception ex)
            {
                gc.DebugError(ex, "GetDatabase ");        
                // If the database is already tracked and marked changed, Dispose keeps it in the
                // list.
                Dispose(pDb);
                pDb = null;
                return null;
            }
            return pDb;            
        }

        /// <summary>
        /// Writes to the active document's command line. It does nothing when there is no active
        /// document or writing fails.
        /// </summary>
        public static void Message(string strMessage)
        {
            try
            {
                Editor ed = BApplication.DocumentManager.MdiActiveDocument.Editor;
                if (ed != null)
                    ed.WriteMessage(strMessage);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Setting a null value or the already active document does nothing. A failed switch is
        /// only logged.
        /// </summary>
        public static Document CurrentDocument
        {
            get
            {
                return Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            }
            set
            {
                try
                {
                    if (Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument != value && value != null)
                    {
                        Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument = value;
                    }
                }
                catch (Exception ex)
                {
                    gc.DebugErrorLog(ex, "CurrentDocument set");
                }
            }
        }

        /// <summary>
        /// Gives the active document's Name, or "" when no document is active. GetDatabase compares
        /// its argument with this value.
        /// </summary>
        public static string CurrentFileName
        {
            get
            {               
                Document pDoc = CurrentDocument;
                if (pDoc == null)
                    return "";
                return pDoc.Name;
            }
        }

        /// <summary>
        /// Shows a message box on an exception instead of logging it, then returns null.
        /// </summary>
        public static Database CurrentDB
        {
            get
            {
                try
                {
                    Document pDoc = CurrentDocument;
                    if (pDoc != null)
                    {
                        return pDoc.Database;
                    }
                }
                catch (Exception ex)
                {
                    System.Windows.Forms.MessageBox.Show(ex.Message, "CurrentDB");
                }
                return null;
            }
        }

        /// <summary>
        /// Redraws through the document's editor. It returns false for a missing document or
        /// editor, or when the redraw throws.
        /// </summary>
        public static bool UpdateScreen(Document pDoc)
        {
            try
            {
                if (pDoc == null || pDoc.Editor == null)
                    return false;
                pDoc.Editor.UpdateScreen();
                return true;
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// Returns true when the object is already read-only or the downgrade worked. It returns
        /// false for null or on an exception, which is only logged.
        /// </summary>
        public static bool DowngradeOpen(DBObject pEnt)
        {
            try
            {
                if (pEnt == null)
                    return false;
                if (!pEnt.IsWriteEnabled)
                    return true;

                pEnt.DowngradeOpen();
                return !pEnt.IsWriteEnabled;
            }
            catch (Exception ex)
            {
                gc.DebugMsg("  DowngradeOpen " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns true when the object is already writable or the upgrade worked. It returns false
        /// for null or on an exception, which is only logged.
        /// </summary>
        public static bool UpgradeOpen(DBObject pEnt)
        {
            try
            {
                if (pEnt == null)
                    return false;
                if (pEnt.IsWriteEnabled)
                    return true;

                pEnt.UpgradeOpen();
                return pEnt.IsWriteEnabled;

            }
            catch (Exception ex)
            {
                gc.DebugMsg("  UpgradeOpen " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Returns 0 for null, and Handle2ObjectId treats 0 as no object.
        /// </summary>
        public static long Entity2Handle(Entity pEnt)
        {
            if (pEnt == null)
                return 0;
            return pEnt.Handle.Value;
        }
        /// <summary>
        /// Returns 0 for an invalid id, which matches the no-object value used by Handle2ObjectId.
        /// </summary>
        public static long ObjectId2Handle(ObjectId objId)
        {            
            if (!objId.IsValid)
                return 0;
            return objId.Handle.Value;
        }

        /// <summary>
        /// A null db falls back to the current document's database. A zero handle, no database, an
        /// unknown handle or any exception gives a default ObjectId. Passing false to GetObjectId
        /// means no new id is created for a handle that does not exist.
        /// </summary>
        public static ObjectId Handle2ObjectId(Database db, long lHandle)
        {
            ObjectId objId = new ObjectId();
            try
            {
                if (lHandle == 0)
                    return objId;

                global::Teigha.DatabaseServices.Handle h = new global::Teigha.DatabaseServices.Handle(lHandle);
                if (db == null)
                    db = CurrentDB;
                if (db == null)
                    return objId;
                return db.GetObjectId(false, h, 0);
            }
            catch
            {
            }
            return objId;
        }

        /// <summary>
        /// A non-empty name goes through GetDatabase, so the drawing may be read from disk into a
        /// tracked side database as a side effect.
        /// </summary>
        public static ObjectId Handle2ObjectId(string dwgName, long lHandle)
        {
            return Handle2ObjectId(DwgPath2Database(dwgName), lHandle);
        }

        public static BlockReference Handle2BlockReference(Transaction trans, Database db, long lHandle)
        {
            return Handle2Entity(trans, db, lHandle, OpenMode.ForRead) as BlockReference;
        }

        /// <summary>
        /// Opens through the caller's transaction. The two true arguments allow erased objects and
        /// objects on locked layers. Non-entity objects give null.
        /// </summary>
        public static Entity Handle2Entity(Transaction trans, Database db, long lHandle, OpenMode openmode)
        {
            if (db == null || lHandle == 0 || trans == null)
                return null;
            try
            {
                ObjectId objId = Handle2ObjectId(db, lHandle);
                if (!objId.IsValid || objId.Database == null)
                    return null;
                return trans.GetObject(objId, openmode, true, true) as Entity;
            }
            catch (System.Exception ex)
            {
                gc.DebugError(ex, "Handle2Entity");
            }
            return null;            
        }

        /// <summary>
        /// Gives null when OpenObject gives null. A non-entity object makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public static Entity ObjectId2Entity(ObjectId objId, Transaction trans)
        {
            return (Entity)OpenObject(objId, OpenMode.ForRead, trans);                
        }

        /// <summary>
        /// The transaction call runs inside the try block, so failures, including a null trans, are
        /// logged and give null.
        /// </summary>
        public static DBObject OpenObject(ObjectId objId, OpenMode openmode, Transaction trans)
        {
            if (!objId.IsValid || objId.Database == null)
                return null;
            DBObject pObj = null;
            try
            {
                pObj = trans.GetObject(objId, openmode, true, true);                
            }
            catch (System.Exception ex)
            {
                gc.DebugError(ex, "ObjectId2Entity");
            }
            return pObj;
        }

        public static Database DwgPath2Database(string dwgName)
        {
            if (string.IsNullOrEmpty(dwgName))
                return acad.CurrentDB;
            return GetDatabase(dwgName, false);
        }

		/// <summary>
		/// Splits the input at the first XREF_NAME_DELIMITER into a master path and an xref part,
		/// and reads arr[1] without checking its length. An empty xref part gives the master path.
		/// A part containing a backslash is taken as a full path. Otherwise the part is placed in
		/// the master's folder with the master's extension, so "C:\p\a.dwg" with xref part "b"
		/// gives "C:\p\b.dwg".
		/// </summary>
		public static string GetValidPathXref(string sFile)
		{
            string[] arr = su.String2Array(sFile, dm.XREF_NAME_DELIMITER, 2);

            if (string.IsNullOrEmpty(arr[1]))
                return arr[0];

            if (arr[1].Contains("\\"))
                return arr[1];

            return System.IO.Path.GetDirectoryName(arr[0]) + "\\" + arr[1] + System.IO.Path.GetExtension(arr[0]);			
		}	
		/// <summary>
		/// Gives the text before the first delimiter, which is the whole input when there is no
		/// delimiter.
		/// </summary>
		public static string GetValidPathMaster(string sFile)
		{
            string[] arr = su.String2Array(sFile, dm.XREF_NAME_DELIMITER, 2);
            return arr[0];            
		}									
		/// <summary>
		/// True when the delimiter appears anywhere in the input. A null sFile throws.
		/// </summary>
		public static bool IsXrefPath(string sFile)
		{
            return sFile.Contains(dm.XREF_NAME_DELIMITER);
        }	
		/// <summary>
		/// Gives the text after the first delimiter, or "" when there is none.
		/// </summary>
		public static string GetXrefName(string sFile)
		{
            string[] arr = su.String2Array(sFile, dm.XREF_NAME_DELIMITER, 2);
            if (string.IsNullOrEmpty(arr[1]))
                return "";
            return arr[1];
		}	
		
		/// <summary>
		/// GetDatabase and GetDocument call this, so xref-style input always resolves to the xref's
		/// own file path, never the master's.
		/// </summary>
		public static string GetValidPath(string sFile)
		{
            return GetValidPathXref(sFile);
		}

		/// <summary>
		/// Every formula name below begins with the prefix returned here.
		/// </summary>
		public static string FormulaCategoryBlockStart
		{
			get { return "Block."; }
		}
		public static string FormulaXData
		{
			get { return "Block.XData"; }
		}

		public static string FormulaLayout
		{			
			get { return "Block.Layout"; }
		}
		public static string FormulaBlockName
		{			
			get { return "Block.Name"; }
		}
		public static string FormulaGroup
		{
			get { return "Block.Group"; }
		}
		public static string FormulaLayer
		{
			get { return "Block.Layer"; }
		}
        public static string FormulaInsertX
        {
            get { return "Block.InsertX"; }
        }
        public static string FormulaInsertY
        {
            get { return "Block.InsertY"; }
        }
        public static string FormulaInsertZ
        {
            get { return "Block.InsertZ"; }
        }
		public static string FormulaScale
		{
			get { return "Block.Scale"; }
		}
    }
}
