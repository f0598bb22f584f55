/*
 * Drives the attribute field features on the example drawing: a dynamic property's allowed values,
 * editing an attribute's field through the field dialog from a grid cell or directly, and the
 * showFieldDialog command. Each test runs inside Ui.Run on the shared UI thread. Each test queues
 * its dialog answers with Ui.AnswerEach before the call that opens the dialog, because that call
 * blocks until the dialog closes. Code and Cancel are those answers, and FieldCode reads the
 * stored code back from the drawing.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Allowed values of a dynamic property, an attribute's field through the field dialog, and the
	/// showFieldDialog command.
	/// </summary>
	public class FieldTests
	{
		/// <summary>
		/// The field dialog is recognised by its form name alone.
		/// </summary>
		static bool IsFieldDialog(Form f)
		{
			return f.Name == "FieldDialog";
		}

		/// <summary>
		/// Builds a field dialog answer. It first hands the code the dialog opened with to seen, if
		/// given, then replaces that code with sCode and presses OK, so a test can check what the
		/// dialog was filled with.
		/// </summary>
		static Action<Form> Code(string sCode, Action<string> seen = null)
		{
			return f =>
			{
				TextBox tb = Ui.Find<TextBox>(f, "tbFieldCode");
				if (seen != null)
					seen(tb.Text);
				tb.Text = sCode;
				Ui.Click(f, "butOk");
			};
		}

		static void Cancel(Form f)
		{
			Ui.Click(f, "butCancel");
		}

		/// <summary>
		/// Returns the field code of the tagged attribute on the block reference with this handle,
		/// or null when the attribute has no field. The transaction is only read from and is
		/// disposed without a commit.
		/// </summary>
		static string FieldCode(Database db, long lHandle, string sTag)
		{
			using (Transaction tr = db.TransactionManager.StartTransaction())
			{
				AttributeReference att = acadUtil.GetAttributeReference(tr, Cad.Get<BlockReference>(db, lHandle), sTag);
				return att.HasFields ? ((Field)tr.GetObject(att.GetField(), OpenMode.ForRead)).GetFieldCode() : null;
			}
		}

		[Fact]
		public void DynamicPropertyCellOffersItsAllowedValues()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				dman.dmForm f = Cad.Window();
				// Only the dynamic property column gives a list. A plain attribute of the same
				// block and an attribute of another block both give null.
				Assert.Equal(new[] { "25", "50", "80", "100" }, acadUtil.Cell2List(Cad.Row(f, 0x6A).Cells["ATT:Size"]));
				Assert.Null(acadUtil.Cell2List(Cad.Row(f, 0x6A).Cells["ATT:TAG"]));
				Assert.Null(acadUtil.Cell2List(Cad.Row(f, 0x61).Cells["ATT:NAME"]));
			});
		}

		[Fact]
		public void FieldCellIsEditedThroughTheFieldDialogAndCancelLeavesIt()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				dman.dmForm f = Cad.Window();
				DataGridViewCell cell = Cad.Row(f, 0x67).Cells["ATT:AREA"];
				string sOld = FieldCode(db, 0x67, "AREA");
				Assert.Equal("20000000.00 mm2", cell.Value);

				// Cancel must leave both the stored field code and the attribute's shown text as
				// they were.
				Ui.AnswerEach(IsFieldDialog, Cancel);
				f.dgvData.CurrentCell = cell;
				f.dgvData.BeginEdit(true);
				Assert.Equal(sOld, FieldCode(db, 0x67, "AREA"));
				Assert.Equal("20000000.00 mm2", Cad.Att(db, 0x67, "AREA"));

				string sShown = null;
				// The dialog must open showing the stored code. OK must store the new code and
				// refresh both the attribute text and the grid cell with the evaluated value.
				Ui.AnswerEach(IsFieldDialog, Code("Room %<\\AcVar Filename>%", s => sShown = s));
				f.dgvData.BeginEdit(true);
				Assert.Equal(sOld, sShown);
				Assert.Equal("Room %<\\AcVar Filename>%", FieldCode(db, 0x67, "AREA"));
				Assert.Equal("Room main.dwg", Cad.Att(db, 0x67, "AREA"));
				Assert.Equal("Room main.dwg", cell.Value);
			});
		}

		[Fact]
		public void NewFieldIsAttachedToAnAttributeWithout()
		{
			Ui.Run(() =>
			{
				Database db = Cad.OpenExample().Database;
				Assert.Null(FieldCode(db, 0x61, "NAME"));
				string sText = null;
				Ui.AnswerEach(IsFieldDialog, Code("%<\\AcVar Filename>%"));
				// On an attribute with no field, EditFieldCode attaches a new one and returns the
				// evaluated text through sText.
				Assert.True(acadUtil.EditFieldCode(db.Filename, 0x61, "NAME", null, ref sText));
				Assert.Equal("main.dwg", sText);
				Assert.Equal("%<\\AcVar Filename>%", FieldCode(db, 0x61, "NAME"));
				Assert.Equal("main.dwg", Cad.Att(db, 0x61, "NAME"));
			});
		}

		[Fact]
		public void ShowFieldDialogReportsTheFieldCode()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				string sEdited = null;
				var messages = new System.Collections.Generic.List<string>();
				Action<Form> ok = m => { messages.Add(Ui.MessageText(m)); Ui.Click(m, "OK"); };
				// One answer list covers the dialogs and message boxes in the order the command
				// shows them: code A, a message, Cancel, a message, code B (the dialog must open
				// showing A), and a last message.
				Ui.AnswerEach(f => IsFieldDialog(f) || Ui.IsMessage(f),
					Code("A"), ok, Cancel, ok, Code("B", s => sEdited = s), ok);
				acadUtil.showFieldDialog();
				Assert.Equal("A", sEdited);
				Assert.Equal(new[] { "test 2 - ci vymaze", "newField.GetFieldCode=A", "=> newField.GetFieldCode=B" }, messages);
			});
		}
	}
}
