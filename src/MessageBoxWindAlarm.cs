/*
 * Alarm dialog that grows by one weather row for each AddAlarm call and lists each Metar above a
 * fixed panel of three buttons. The buttons end the dialog with OK, Cancel or Abort, so a caller
 * tells them apart by the dialog result.
 */
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace WindAlarm
{
	public class MessageBoxWindAlarm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button btnSurfin;
		private System.Windows.Forms.Panel panelDefaultControls;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.Button buttonWindAlarm;
		private System.ComponentModel.Container components = null;
		private ArrayList arWeatherCtrls = new ArrayList();

		// ----------------------------------------------------
		/// <summary>
		/// Default Constructor
		/// </summary>
		public MessageBoxWindAlarm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		// ----------------------------------------------------
		public void AddAlarm(Metar metar)
		{
			WeatherCtrl ctrl = new WeatherCtrl();
			ctrl.SetData(metar);
			ctrl.SetStatusImage("WindAlarm");
			// Rows stack from the top, and row n (counting from 0) sits at y = 8 + n × row height.
			// The count is read before the new row is added to the list.
			ctrl.Location = new Point(8, arWeatherCtrls.Count * ctrl.Height + 8);
			arWeatherCtrls.Add(ctrl);
			//
			this.Size = new Size(this.Size.Width, this.Size.Height + ctrl.Height);
			this.panelDefaultControls.Location = new Point(this.panelDefaultControls.Location.X, this.panelDefaultControls.Location.Y + ctrl.Height);
			this.Controls.Add(ctrl);
		}
		// ----------------------------------------------------
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MessageBoxWindAlarm));
			this.btnSurfin = new System.Windows.Forms.Button();
			this.panelDefaultControls = new System.Windows.Forms.Panel();
			this.buttonWindAlarm = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.panelDefaultControls.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnSurfin
			// 
			this.btnSurfin.DialogResult = System.Windows.Forms.DialogResult.Abort;
			resources.ApplyResources(this.btnSurfin, "btnSurfin");
			this.btnSurfin.Name = "btnSurfin";
			// 
			// panelDefaultControls
			// 
			this.panelDefaultControls.Controls.Add(this.buttonWindAlarm);
			this.panelDefaultControls.Controls.Add(this.btnClose);
			this.panelDefaultControls.Controls.Add(this.btnSurfin);
			resources.ApplyResources(this.panelDefaultControls, "panelDefaultControls");
			this.panelDefaultControls.Name = "panelDefaultControls";
			// 
			// buttonWindAlarm
			// 
			this.buttonWindAlarm.DialogResult = System.Windows.Forms.DialogResult.OK;
			resources.ApplyResources(this.buttonWindAlarm, "buttonWindAlarm");
			this.buttonWindAlarm.Name = "buttonWindAlarm";
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			resources.ApplyResources(this.btnClose, "btnClose");
			this.btnClose.Name = "btnClose";
			// 
			// MessageBoxWindAlarm
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.Controls.Add(this.panelDefaultControls);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "MessageBoxWindAlarm";
			this.panelDefaultControls.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
	}
}
