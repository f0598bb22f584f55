/*
 * Both ways in, the Load auto-login and the OK button, go through Login, which replaces
 * dbUtil.CurrentUser and, on success, saves the name and password that the next Load reads back.
 * The constructor fills the labels and the remembered user name before the form is shown.
 */
using System;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// Log-in to the data manager's database. OK with a known user and the right password sets
	/// dbUtil.CurrentUser and closes; a wrong or empty entry is told and the dialog stays. Cancel
	/// sets gc.IsExited. With the AutoLogin option and a remembered log-in (Last/User and
	/// Last/Password) the dialog logs in on Load and closes without asking.
	/// </summary>
	public class dbConnectForm : Form
	{
		private System.ComponentModel.IContainer components = null;
		internal Label labelUser;
		internal Label labelPassword;
		internal TextBox tbUser;
		internal TextBox tbPassword;
		internal Button butOk;
		internal Button butCancel;

		public dbConnectForm()
		{
			InitializeComponent();
			Text = gc.S("Log_in");
			labelUser.Text = gc.S("User");
			labelPassword.Text = gc.S("Password");
			tbUser.Text = Option.GetLast("User");
			Option.RestoreWindowStatus(this, "dbConnectForm");
		}

		/// <summary>
		/// CurrentUser is overwritten on every try, so a failed attempt leaves it null.
		/// </summary>
		private bool Login(string sUser, string sPassword)
		{
			dbUtil.CurrentUser = dbUtil.Login(sUser, sPassword);
			gc.DebugMsg("dbConnectForm Login " + sUser + " => " + (dbUtil.CurrentUser != null).ToString());
			if (dbUtil.CurrentUser == null)
				return false;
			Option.SetLast("User", sUser);
			Option.SetLast("Password", sPassword);
			return true;
		}

		private void dbConnectForm_Load(object sender, EventArgs e)
		{
			string sUser = Option.GetLast("User");
			// Because of the && order, Login is never called when AutoLogin is off or no name is
			// remembered; a failed auto-login leaves the dialog open for typing.
			if (Option.GetLastBool("AutoLogin") && sUser != "" && Login(sUser, Option.GetLast("Password")))
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void butOk_Click(object sender, EventArgs e)
		{
			// Only the name is trimmed; the password is passed exactly as typed.
			if (tbUser.Text.Trim() == "" || tbPassword.Text == "")
			{
				dbUtil.CurrentUser = null;
				su.MessageWarning(gc.S("Enter_user_and_password"));
				return;
			}
			if (!Login(tbUser.Text.Trim(), tbPassword.Text))
			{
				su.MessageWarning(gc.S("Unknown_user_or_wrong_password"));
				return;
			}
			// Bounds are saved only after a typed log-in succeeds, not on Cancel or auto-login.
			Option.SaveWindowStatus(this, "dbConnectForm");
			DialogResult = DialogResult.OK;
			Close();
		}

		private void butCancel_Click(object sender, EventArgs e)
		{
			// The form closes through butCancel.DialogResult, set in InitializeComponent; this
			// handler only flags the exit.
			gc.IsExited = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(dbConnectForm));
			this.labelUser = new System.Windows.Forms.Label();
			this.labelPassword = new System.Windows.Forms.Label();
			this.tbUser = new System.Windows.Forms.TextBox();
			this.tbPassword = new System.Windows.Forms.TextBox();
			this.butOk = new System.Windows.Forms.Button();
			this.butCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelUser
			// 
			resources.ApplyResources(this.labelUser, "labelUser");
			this.labelUser.Name = "labelUser";
			// 
			// labelPassword
			// 
			resources.ApplyResources(this.labelPassword, "labelPassword");
			this.labelPassword.Name = "labelPassword";
			// 
			// tbUser
			// 
			resources.ApplyResources(this.tbUser, "tbUser");
			this.tbUser.Name = "tbUser";
			// 
			// tbPassword
			// 
			resources.ApplyResources(this.tbPassword, "tbPassword");
			this.tbPassword.Name = "tbPassword";
			this.tbPassword.UseSystemPasswordChar = true;
			// 
			// butOk
			// 
			resources.ApplyResources(this.butOk, "butOk");
			this.butOk.Image = global::lantara.datamngr.Properties.Resources.imageOk;
			this.butOk.Name = "butOk";
			this.butOk.UseVisualStyleBackColor = true;
			this.butOk.Click += new System.EventHandler(this.butOk_Click);
			// 
			// butCancel
			// 
			resources.ApplyResources(this.butCancel, "butCancel");
			this.butCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.butCancel.Image = global::lantara.datamngr.Properties.Resources.imageCancel;
			this.butCancel.Name = "butCancel";
			this.butCancel.UseVisualStyleBackColor = true;
			this.butCancel.Click += new System.EventHandler(this.butCancel_Click);
			// 
			// dbConnectForm
			// 
			this.AcceptButton = this.butOk;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.butCancel;
			this.Controls.Add(this.labelUser);
			this.Controls.Add(this.tbUser);
			this.Controls.Add(this.labelPassword);
			this.Controls.Add(this.tbPassword);
			this.Controls.Add(this.butOk);
			this.Controls.Add(this.butCancel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dbConnectForm";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Load += new System.EventHandler(this.dbConnectForm_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
