/*
 * A fixed-size dialog with a short-format date picker and OK and Cancel buttons, which close a
 * modal ShowDialog with their DialogResult; Enter and Escape act as those buttons. SelectedValue
 * reads the picked day.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindAlarm
{
	/// <summary>
	/// A small dialog to pick a day. It opens at the Location its caller sets.
	/// </summary>
	public class FormDateTimePicker : Form
	{
		private DateTimePicker dtpDate;
		private Button btnOK;
		private Button btnCancel;

		public FormDateTimePicker() {
			dtpDate = new DateTimePicker();
			btnOK = new Button();
			btnCancel = new Button();
			dtpDate.Format = DateTimePickerFormat.Short;
			dtpDate.Location = new Point(8, 8);
			dtpDate.Size = new Size(176, 20);
			btnOK.Text = "OK";
			btnOK.DialogResult = DialogResult.OK;
			btnOK.Location = new Point(8, 40);
			btnOK.Size = new Size(84, 24);
			btnCancel.Text = "Cancel";
			btnCancel.DialogResult = DialogResult.Cancel;
			btnCancel.Location = new Point(100, 40);
			btnCancel.Size = new Size(84, 24);
			Controls.Add(dtpDate);
			Controls.Add(btnOK);
			Controls.Add(btnCancel);
			AcceptButton = btnOK;
			CancelButton = btnCancel;
			ClientSize = new Size(192, 72);
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
			Text = "WindAlarm";
		}

		public DateTime SelectedValue {
			// Date drops the time of day: a value of 14:30 on a given day comes back as that day
			// at 00:00.
			get { return dtpDate.Value.Date; }
		}
	}
}
