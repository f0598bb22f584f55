// Stands in for the CAD system's field dialog: the native library libAcFdUi.so (stubs/AcFdUi, mapped from
// AcFdUi.arx by the plug-in's dll.config) calls back the handler registered here, which asks for the field code.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Runtime;

namespace Bricscad.ApplicationServices
{
	internal class FieldDialog : Form
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int FieldDialogHandler(ref IntPtr pField, int iEdit, IntPtr pDatabase, IntPtr hWnd);

		[DllImport("libAcFdUi.so")]
		private static extern void AcFdUiSetHandler(FieldDialogHandler handler);

		// Kept alive for the native side.
		private static FieldDialogHandler s_handler;

		internal static void Register()
		{
			s_handler = AskFieldCode;
			try
			{
				AcFdUiSetHandler(s_handler);
			}
			catch (DllNotFoundException ex)
			{
				Application.Log(ex.Message);
			}
		}

		// Returns 1 and the new field's pointer on OK, 0 on Cancel. When editing, *pField names the field to edit.
		private static int AskFieldCode(ref IntPtr pField, int iEdit, IntPtr pDatabase, IntPtr hWnd)
		{
			Field pOld = iEdit != 0 && pField != IntPtr.Zero ? (Field)DisposableWrapper.Create(typeof(Field), pField, false) : null;
			using (FieldDialog dlg = new FieldDialog())
			{
				dlg.tbFieldCode.Text = pOld == null ? "" : pOld.GetFieldCode();
				if (dlg.ShowDialog(Control.FromHandle(hWnd)) != DialogResult.OK)
					return 0;
				pField = new Field(dlg.tbFieldCode.Text).UnmanagedObject;
				return 1;
			}
		}

		private TextBox tbFieldCode = new TextBox();
		private Button butOk = new Button();
		private Button butCancel = new Button();

		private FieldDialog()
		{
			Name = "FieldDialog";
			Text = "Field";
			ClientSize = new System.Drawing.Size(400, 70);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			tbFieldCode.Name = "tbFieldCode";
			tbFieldCode.SetBounds(10, 10, 380, 20);
			butOk.Name = "butOk";
			butOk.Text = "OK";
			butOk.DialogResult = DialogResult.OK;
			butOk.SetBounds(230, 40, 75, 23);
			butCancel.Name = "butCancel";
			butCancel.Text = "Cancel";
			butCancel.DialogResult = DialogResult.Cancel;
			butCancel.SetBounds(315, 40, 75, 23);
			Controls.AddRange(new Control[] { tbFieldCode, butOk, butCancel });
			AcceptButton = butOk;
			CancelButton = butCancel;
		}
	}
}
