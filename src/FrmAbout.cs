/*
 * About dialog. Construction lays out controls from the form's resources and then puts the entry
 * assembly's version number in lblVersion. The contact link opens whatever text its label shows,
 * the web link opens a fixed address, and OK closes the dialog with DialogResult.OK.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;

namespace WindAlarm
{
	public class FrmAbout : Form
	{
		private PictureBox pictureBox4;
		private PictureBox pictureBox3;
		private LinkLabel linkLabelWeb;
		private Label label4;
		private LinkLabel linkLabelContact;
		private Label label3;
		private Label label2;
		private Label label1;
		private PictureBox pictureBox1;
		private Label lblAbout;
		private Button btnOK;
		private Label lblVersion;
		private PictureBox pictureBox2;
		private System.ComponentModel.Container components;

		public FrmAbout()
		{
			InitializeComponent();
			lblVersion.Text = Assembly.GetEntryAssembly().GetName().Version.ToString();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof (FrmAbout));
			this.pictureBox4 = new PictureBox();
			this.pictureBox3 = new PictureBox();
			this.linkLabelWeb = new LinkLabel();
			this.label4 = new Label();
			this.linkLabelContact = new LinkLabel();
			this.label3 = new Label();
			this.label2 = new Label();
			this.label1 = new Label();
			this.pictureBox1 = new PictureBox();
			this.lblAbout = new Label();
			this.btnOK = new Button();
			this.lblVersion = new Label();
			this.pictureBox2 = new PictureBox();
			((ISupportInitialize)(this.pictureBox4)).BeginInit();
			((ISupportInitialize)(this.pictureBox3)).BeginInit();
			((ISupportInitialize)(this.pictureBox1)).BeginInit();
			((ISupportInitialize)(this.pictureBox2)).BeginInit();
			this.SuspendLayout();
			// 
			// pictureBox4
			// 
			resources.ApplyResources(this.pictureBox4, "pictureBox4");
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.TabStop = false;
			// 
			// pictureBox3
			// 
			resources.ApplyResources(this.pictureBox3, "pictureBox3");
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.TabStop = false;
			// 
			// linkLabelWeb
			// 
			resources.ApplyResources(this.linkLabelWeb, "linkLabelWeb");
			this.linkLabelWeb.Name = "linkLabelWeb";
			this.linkLabelWeb.TabStop = true;
			this.linkLabelWeb.UseCompatibleTextRendering = true;
			this.linkLabelWeb.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelWeb_LinkClicked);
			// 
			// label4
			// 
			resources.ApplyResources(this.label4, "label4");
			this.label4.Name = "label4";
			// 
			// linkLabelContact
			// 
			resources.ApplyResources(this.linkLabelContact, "linkLabelContact");
			this.linkLabelContact.Name = "linkLabelContact";
			this.linkLabelContact.TabStop = true;
			this.linkLabelContact.LinkClicked += new LinkLabelLinkClickedEventHandler(this.linkLabelContact_LinkClicked);
			// 
			// label3
			// 
			resources.ApplyResources(this.label3, "label3");
			this.label3.Name = "label3";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// pictureBox1
			// 
			resources.ApplyResources(this.pictureBox1, "pictureBox1");
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.TabStop = false;
			// 
			// lblAbout
			// 
			resources.ApplyResources(this.lblAbout, "lblAbout");
			this.lblAbout.Name = "lblAbout";
			// 
			// btnOK
			// 
			resources.ApplyResources(this.btnOK, "btnOK");
			this.btnOK.DialogResult = DialogResult.OK;
			this.btnOK.Name = "btnOK";
			// 
			// lblVersion
			// 
			resources.ApplyResources(this.lblVersion, "lblVersion");
			this.lblVersion.Name = "lblVersion";
			// 
			// pictureBox2
			// 
			resources.ApplyResources(this.pictureBox2, "pictureBox2");
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.TabStop = false;
			// 
			// FrmAbout
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Dpi;
			this.Controls.Add(this.pictureBox2);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.pictureBox4);
			this.Controls.Add(this.pictureBox3);
			this.Controls.Add(this.linkLabelWeb);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.linkLabelContact);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.pictureBox1);
			this.Controls.Add(this.lblAbout);
			this.Controls.Add(this.btnOK);
			this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
			this.Name = "FrmAbout";
			this.ShowInTaskbar = false;
			((ISupportInitialize)(this.pictureBox4)).EndInit();
			((ISupportInitialize)(this.pictureBox3)).EndInit();
			((ISupportInitialize)(this.pictureBox1)).EndInit();
			((ISupportInitialize)(this.pictureBox2)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		private void linkLabelContact_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The label's own text goes to the shell, so the resource text for linkLabelContact
			// must be something the shell can open.
			System.Diagnostics.Process.Start(linkLabelContact.Text);
		}

		private void linkLabelWeb_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			System.Diagnostics.Process.Start("http://www.vendor.example/index.php?option=com_content&task=view&id=22&Itemid=44");
		}

	}
}
