using System;
using System.Drawing;
using System.Windows.Forms;

namespace lantara.datamngr
{
	/// <summary>
	/// Modeless progress of a job over several files: Label2 names the file, Label3 the step, and
	/// the bar shows the files done plus PercInCurrentFile of the current one.
	/// </summary>
	public class ProgressForm : Form
	{
		private Label label2;
		private Label label3;
		private ProgressBar progressBar;
		private int iTotalFiles;
		private int iCurrentFile;
		private int iPercInCurrentFile;

		public ProgressForm()
		{
			label2 = new Label();
			label3 = new Label();
			progressBar = new ProgressBar();
			SuspendLayout();
			label2.AutoEllipsis = true;
			label2.Location = new Point(12, 12);
			label2.Size = new Size(396, 18);
			label3.Location = new Point(12, 36);
			label3.Size = new Size(396, 18);
			progressBar.Location = new Point(12, 62);
			progressBar.Size = new Size(396, 20);
			ClientSize = new Size(420, 96);
			Controls.Add(label2);
			Controls.Add(label3);
			Controls.Add(progressBar);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			ResumeLayout(false);
		}

		public int TotalFiles
		{
			get { return iTotalFiles; }
			set { iTotalFiles = value; UpdateStatus(); }
		}

		/// <summary>
		/// Counts from 1; a new file starts at 0 %.
		/// </summary>
		public int CurrentFile
		{
			get { return iCurrentFile; }
			set { iCurrentFile = value; iPercInCurrentFile = 0; UpdateStatus(); }
		}

		public string Label2
		{
			get { return label2.Text; }
			set { label2.Text = value; UpdateStatus(); }
		}

		public string Label3
		{
			get { return label3.Text; }
			set { label3.Text = value; UpdateStatus(); }
		}

		public int PercInCurrentFile
		{
			get { return iPercInCurrentFile; }
			set { iPercInCurrentFile = value; UpdateStatus(); }
		}

		/// <summary>
		/// The job runs on the UI thread, so the dialog is repainted here.
		/// </summary>
		private void UpdateStatus()
		{
			Text = iCurrentFile.ToString() + " / " + iTotalFiles.ToString();
			int iPerc = 0;
			if (iTotalFiles > 0)
				iPerc = (Math.Max(iCurrentFile - 1, 0) * 100 + iPercInCurrentFile) / iTotalFiles;
			progressBar.Value = Math.Max(0, Math.Min(100, iPerc));
			Refresh();
		}
	}
}
