/*
 * Starts the plug-in through its IExtensionApplication entry, the connect command with its log-in
 * dialog, and the command that opens the data manager window. Each log-in dialog is answered with
 * Ui.Answer before the command that shows it. The AutoLogin option is set explicitly wherever the
 * dialog's behaviour depends on it. Shared static state, such as the current user and gc.DmForm,
 * is reset or restored so other tests still find what they expect.
 */
using System;
using System.IO;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using Xunit;

namespace lantara.datamngr.Tests
{
	/// <summary>
	/// Loading the plug-in, logging in and opening the data manager window.
	/// </summary>
	public class StartTests
	{
		/// <summary>
		/// Opens the file as a document through the application's COM object, so the plug-in sees a
		/// document being opened.
		/// </summary>
		static void Open(string sFile)
		{
			((BricscadApp.AcadApplication)Application.AcadApplication).Documents.Open(sFile, false, Type.Missing);
		}

		[Fact]
		public void LoadedPlugInClearsTheBackgroundDrawingsWhenADocumentOpens()
		{
			Ui.Run(() =>
			{
				string sMain = Cad.OpenExample().Name;
				string sPlan = Path.Combine(Path.GetDirectoryName(sMain), "plan.dwg");
				// While the plug-in is initialized, opening another document clears the cached
				// background drawing. After Terminate, opening a document leaves the cache alone,
				// so the test clears the cache itself.
				IExtensionApplication app = new Program();
				app.Initialize();
				try
				{
					acad.GetDatabase(sPlan);
					Assert.Single(acad.ExtDwgGetList());
					Open(Cad.CopyExample());
					Assert.Empty(acad.ExtDwgGetList());
				}
				finally
				{
					app.Terminate();
				}
				acad.GetDatabase(sPlan);
				Open(Cad.CopyExample());
				Assert.Single(acad.ExtDwgGetList());
				acad.ExtDwgClear();
			});
		}

		[Fact]
		public void ConnectLogsInWithTheRightPassword()
		{
			Ui.Run(() =>
			{
				// Clearing the user forces a log-in, and with AutoLogin off the dialog appears and
				// is answered.
				dbUtil.CurrentUser = null;
				Option.SetLast("AutoLogin", false);
				Ui.Answer<dbConnectForm>(f => { f.tbUser.Text = "viewer"; f.tbPassword.Text = "viewer"; f.butOk.PerformClick(); });
				new Program().dataManConnect();
				Assert.Equal("viewer", dbUtil.CurrentUser.Name);
				// The viewer role may not modify data.
				Assert.False(dbUtil.CurrentUser.Role.IsDataModifier);

				// With AutoLogin the remembered log-in is used without asking.
				dbUtil.CurrentUser = null;
				Option.SetLast("AutoLogin", true);
				// AutoLogin is switched off again before the assert, so a failing assert does not
				// leave it on.
				new Program().dataManConnect();
				Option.SetLast("AutoLogin", false);
				Assert.Equal("viewer", dbUtil.CurrentUser.Name);
			});
		}

		[Fact]
		public void WrongPasswordIsToldAndKeepsTheDialogOpenWithNoUser()
		{
			Ui.Run(() =>
			{
				Option.SetLast("AutoLogin", false);
				string sMessage = null;
				bool bStillOpen = false;
				CUser user = new CUser();
				// The checks are made inside the answer, while the dialog is still open. The
				// message answer is queued before OK because OK shows it modally. user starts as a
				// non-null CUser, so Assert.Null proves it was overwritten with the current user
				// before Cancel closes the dialog.
				Ui.Answer<dbConnectForm>(f =>
				{
					f.tbUser.Text = "admin";
					f.tbPassword.Text = "wrong";
					Ui.AnswerMessage("OK", s => sMessage = s);
					f.butOk.PerformClick();
					bStillOpen = f.Visible;
					user = dbUtil.CurrentUser;
					f.butCancel.PerformClick();
				});
				new Program().dataManConnect();
				Assert.Equal(gc.S("Unknown_user_or_wrong_password"), sMessage);
				Assert.True(bStillOpen);
				Assert.Null(user);
			});
		}

		[Fact]
		public void CancelledLogInStopsEaklDatamBeforeAnyWindow()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				dman.dmForm old = gc.DmForm;
				// Clearing gc.DmForm makes dataManOpen have to create the window. The old form is
				// restored afterwards for the tests that reuse it.
				gc.DmForm = null;
				try
				{
					Option.SetLast("AutoLogin", false);
					Ui.Answer<dbConnectForm>(f => f.butCancel.PerformClick());
					new Program().dataManOpen();
					Assert.True(gc.IsExited);
					Assert.Null(gc.DmForm);
				}
				finally
				{
					gc.DmForm = old;
				}
			});
		}

		[Fact]
		public void EaklDatamOpensOneWindowAndShowsItAgain()
		{
			Ui.Run(() =>
			{
				Cad.OpenExample();
				dman.dmForm f = Cad.Window();
				Assert.True(f.Visible);
				Assert.NotNull(f.Icon);
				Assert.Equal("admin", dbUtil.CurrentUser.Name);
				// Hiding the window and asking for it again must bring back the same form, visible
				// and in the normal state.
				f.Hide();
				Assert.Same(f, Cad.Window());
				Assert.True(f.Visible);
				Assert.Equal(System.Windows.Forms.FormWindowState.Normal, f.WindowState);
			});
		}
	}
}
