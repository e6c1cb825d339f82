using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Shared.Tools.AppError
{
	/// <summary>
	/// What is known of an exception, in a form that can be serialised and mailed.
	/// </summary>
	[Serializable]
	public class ExceptionInfo
	{
		public string Application;
		public string Version;
		public DateTime Time;
		public string ExceptionType;
		public string Message;
		public string Details;

		public ExceptionInfo(Exception exception) {
			Application = System.Windows.Forms.Application.ProductName;
			Version = System.Windows.Forms.Application.ProductVersion;
			Time = DateTime.Now;
			ExceptionType = exception.GetType().FullName;
			Message = exception.Message;
			Details = exception.ToString();
		}

		public override string ToString() {
			return Application + " " + Version + Environment.NewLine + Time.ToString("s") + Environment.NewLine + Details;
		}
	}

	/// <summary>
	/// Shows an exception: the title text and the message, the details on demand. A restart choice
	/// restarts the program, a checked report box mails the details to MailTo, and for an
	/// unhandled exception the program ends when the dialog closes.
	/// </summary>
	public class frmExceptionInfo : Form
	{
		private ExceptionInfo info;
		private Label lblTitle = new Label();
		private Label lblMessage = new Label();
		private TextBox edtDetails = new TextBox();
		private CheckBox chkRestart = new CheckBox();
		private CheckBox chkReportError = new CheckBox();
		private Button btnDetails = new Button();
		private Button btnDebug = new Button();
		private Button btnOK = new Button();

		public bool UnhandledException = false;
		public string MailTo = string.Empty;

		public frmExceptionInfo(ExceptionInfo exceptionInfo) {
			info = exceptionInfo;
			lblTitle.SetBounds(8, 8, 456, 48);
			lblMessage.SetBounds(8, 60, 456, 36);
			lblMessage.Text = info.ExceptionType + ": " + info.Message;
			chkRestart.SetBounds(8, 100, 456, 20);
			chkRestart.Text = "Restart " + info.Application;
			chkRestart.Visible = false;
			chkReportError.SetBounds(8, 122, 456, 20);
			chkReportError.Text = "Report the error by mail";
			chkReportError.Visible = false;
			btnDetails.SetBounds(8, 150, 96, 24);
			btnDetails.Text = "Details >>";
			btnDetails.Click += new EventHandler(btnDetails_Click);
			btnDebug.SetBounds(268, 150, 96, 24);
			btnDebug.Text = "Debug";
			btnDebug.Visible = false;
			btnDebug.Click += new EventHandler(btnDebug_Click);
			btnOK.SetBounds(368, 150, 96, 24);
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			edtDetails.SetBounds(8, 182, 456, 200);
			edtDetails.Multiline = true;
			edtDetails.ReadOnly = true;
			edtDetails.ScrollBars = ScrollBars.Both;
			edtDetails.WordWrap = false;
			edtDetails.Text = info.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
			Controls.AddRange(new Control[] { lblTitle, lblMessage, chkRestart, chkReportError, btnDetails, btnDebug, btnOK, edtDetails });
			AcceptButton = btnOK;
			ClientSize = new Size(472, 182);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = info.Application;
		}

		public string TitleText {
			set { lblTitle.Text = value; }
		}

		public bool ShowAppRestart {
			set { chkRestart.Visible = value; }
		}

		public bool ShowReportErrorLabel {
			set { chkReportError.Visible = value; }
		}

		public bool CheckReportErrorLabel {
			set { chkReportError.Checked = value; }
		}

		public bool ShowDebugButton {
			set { btnDebug.Visible = value; }
		}

		private void btnDetails_Click(object sender, EventArgs e) {
			ClientSize = new Size(472, ClientSize.Height > 182 ? 182 : 390);
		}

		private void btnDebug_Click(object sender, EventArgs e) {
			System.Diagnostics.Debugger.Launch();
		}

		protected override void OnClosed(EventArgs e) {
			base.OnClosed(e);
			if (chkReportError.Visible && chkReportError.Checked) {
				try {
					Shared.Tools.Mail.SendMailMapi.SendMail(info.Application + " - " + info.ExceptionType, info.ToString(), new DictionaryEntry[] { new DictionaryEntry(MailTo, MailTo) }, null, false);
				} catch (Shared.Tools.Mail.MapiException exc) {
					MessageBox.Show(exc.Message, info.Application, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
			// A restart starts a new instance with the same arguments and ends this one.
			bool restart = chkRestart.Visible && chkRestart.Checked;
			if (restart) {
				string[] args = Environment.GetCommandLineArgs();
				System.Diagnostics.Process.Start(System.Windows.Forms.Application.ExecutablePath, string.Join(" ", args, 1, args.Length - 1));
			}
			if (restart || UnhandledException) {
				// The other forms are disposed first: under Mono a tray icon left to the finalizer
				// at exit hangs or crashes the ending process.
				for (int i = System.Windows.Forms.Application.OpenForms.Count - 1; i >= 0; i--)
					if (System.Windows.Forms.Application.OpenForms[i] != this)
						System.Windows.Forms.Application.OpenForms[i].Dispose();
				Environment.Exit(restart ? 0 : 1);
			}
		}
	}
}
