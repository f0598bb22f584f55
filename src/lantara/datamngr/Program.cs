/*
 * Connects the data manager to Bricscad as an extension application. Initialize and Terminate add
 * and remove a handler that clears data through acad.ExtDwgClear whenever a document starts being
 * created. Two commands exist: one shows the connection dialog, and the other prepares gc, may
 * show that dialog, and then opens the main form. gc.DmForm is the shared state here: the first
 * successful call creates and shows the form, and later calls reuse it.
 */
using System;
using System.Drawing;
using System.Data.OleDb;
using System.Windows.Forms;
using Teigha;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.DatabaseServices;

namespace lantara.datamngr {
    public class Program : IExtensionApplication {
        private bool m_bStarted = false;

        public void Initialize() {
            InitDm();
        }
        public void Terminate() {
            DisposeDm();
        }

        /// <summary>
        /// Shows the connection dialog modally with no owner window, and the using block disposes
        /// it on return.
        /// </summary>
        [CommandMethod("eakl_datam_connect")]
        public void dataManConnect() {
            using (dbConnectForm form = new dbConnectForm()) {
                form.ShowDialog(null);
            }
        }
        [CommandMethod("eakl_datam")]
        public void dataManOpen() {
            // gc is prepared on every run of the command. IsExited is reset first, so the check
            // below reflects only what happens during this call.
            gc.Initialize();
            gc.IsExited = false;
            gc.FamilitApp = 6412;
            gc.LNDM(true);
            // Only Teigha.Runtime.Exception is caught and logged; any other exception type reaches
            // the caller.
            try {
                if (!m_bStarted) { // Spustim jen jednou
                    m_bStarted = true;
                }
                // The connection dialog is shown here only for the Process SQL method when
                // su.IsAccess() is false.
                if (dbUtil.CurrentSqlMethod == dbUtil.SqlMethod.Process && !su.IsAccess()) {
                    dataManConnect();
                }
                if (gc.IsExited) {
                    gc.DebugMsg("Exit on StartUp ");
                    return;
                }
                // With no logged-in user the main form is not opened.
                if (dbUtil.CurrentUser == null) {
                    gc.DebugMsg("dbUtil.CurrentUser == null");
                    return;
                }

                // First run: the form is created and shown modeless inside a culture override.
                // When the Bricscad COM application object is available, its main window handle is
                // wrapped as the owner; otherwise the form is shown with no owner given.
                if (gc.DmForm == null) {
                    Cursor.Current = Cursors.WaitCursor;
					using (var mco = new MyCultureOverride()) {
						gc.DmForm = new dman.dmForm();
	                    var ba = Bricscad.ApplicationServices.Application.AcadApplication as BricscadApp.AcadApplication;
	                    if (ba != null) {
	                        gc.DebugMsg("Pred ShowDialog aa.Caption="+ba.Caption+" HWND="+ba.HWND.ToString() +" ver="+ba.Version);
	                        Bricscad.ApplicationServices.Application.ShowModelessDialog(new WindowWrapper(ba.Application.HWND), gc.DmForm, true);
	                    }
	                    else {
	                        gc.DebugMsg("!!!! NEMAM BricscadApp.AcadApplication");
	                        Bricscad.ApplicationServices.Application.ShowModelessDialog(gc.DmForm);
	                    }
						}
                    gc.DmForm.Icon = global::lantara.datamngr.Properties.Resources.dm;

                    Cursor.Current = Cursors.Default;
                } else {
					// Later runs reuse the existing form, show it again if hidden, and restore it
					// to the normal window state.
					using (var mco = new MyCultureOverride()) {
						if (!gc.DmForm.Visible) {
                            gc.DmForm.Show();
                        }
                        gc.DmForm.WindowState = FormWindowState.Normal;
					}
                }

            } catch (Teigha.Runtime.Exception exception) {
                gc.DebugError(exception, "dmForm");
            }
        }
        /// <summary>
        /// Subscribes the static handler. Initialize calls this once when the extension loads.
        /// </summary>
        public static void InitDm() {
            Bricscad.ApplicationServices.Application.DocumentManager.DocumentCreateStarted += new Bricscad.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreateStarted);
        }
        /// <summary>
        /// Removing a new delegate for the same static method detaches the earlier subscription,
        /// because delegates compare equal by target and method. gc.TFstop runs afterwards.
        /// </summary>
        public static void DisposeDm() {
			Bricscad.ApplicationServices.Application.DocumentManager.DocumentCreateStarted -= new Bricscad.ApplicationServices.DocumentCollectionEventHandler(DocumentManager_DocumentCreateStarted);
            gc.TFstop();
        }
        /// <summary>
        /// Every document creation start clears data through acad.ExtDwgClear.
        /// </summary>
        static void DocumentManager_DocumentCreateStarted(object sender, Bricscad.ApplicationServices.DocumentCollectionEventArgs e) {
            gc.DebugMsg("DocumentManager_DocumentCreateStarted");
            acad.ExtDwgClear();
        }
    }
}
