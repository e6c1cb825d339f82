/*
 * Shows one weather station's latest METAR reading as a small panel: a header with the station
 * name and local report time, a wind icon with text, the temperature, and up to four weather icons
 * with a localized description. SetData clears every display field and stored station value first,
 * then fills them from the report. SaveData appends the reading to a per-station history file.
 * GenerateReport turns that history into HTML through an XSLT stylesheet and opens it. resStrings
 * is created only by SetData when it gets a non-null report, so the report and remove handlers
 * need SetData to have run that way first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;

namespace WindAlarm
{
	public class WeatherCtrl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Clears the images and texts the designer resources put in, so the control stays blank
		/// until SetData fills it.
		/// </summary>
		public WeatherCtrl() {
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			picStatus.Image = null;

			lblStation.Text = string.Empty;

			picWind.Image = null;
			lblWindDir.Text = string.Empty;
			lblWindSpeed.Text = string.Empty;

			picTemp.Image = null;
			lblTemp.Text = string.Empty;
			lblWindChill.Text = string.Empty;


			picWeather1.Image = null;
			picWeather2.Image = null;
			picWeather3.Image = null;
			picWeather4.Image = null;

			lblWeather.Text = string.Empty;
		}
		
		/// <summary>
		/// Builds the resource name as "&lt;assembly name&gt;.res.&lt;name&gt;.ico", for example
		/// "&lt;assembly&gt;.res.TempLow.ico". If no such resource exists, the current image is
		/// left as it is rather than cleared, so callers that need a blank box must null it first,
		/// as SetData does.
		/// </summary>
		private void SetPictureBox(PictureBox pb, string name) {
			Stream st = Assembly.GetExecutingAssembly().GetManifestResourceStream(Assembly.GetExecutingAssembly().GetName().Name+".res."+name+".ico");
			if( st != null ) {
				pb.Image = Image.FromStream(st);
			}
		}

		/// <summary>
		/// Makes only the station name clickable: the link ends at the "  [" that SetHeader always
		/// appends before the timestamp. With no coordinates the link has zero length, so nothing
		/// in the header can be clicked.
		/// </summary>
		private void UpdateLink() {
			if( StationCoordinates != System.Drawing.Point.Empty ) {
				lblStation.LinkArea		= new LinkArea( 0, lblStation.Text.IndexOf("  [") );
			}else{
				lblStation.LinkArea		= new LinkArea( 0, 0 );
			}
		}

		/// <summary>
		/// Created on the first SetData call with a report, from the "&lt;namespace&gt;.strings"
		/// resources. Weather codes are used directly as keys in it.
		/// </summary>
		private System.Resources.ResourceManager resStrings;
		private System.Windows.Forms.PictureBox picStatus;
		private System.Windows.Forms.Label		lblWindDir;
		private System.Windows.Forms.Panel		panelWind;
		private System.Windows.Forms.PictureBox picWind;
		private System.Windows.Forms.PictureBox picWeather1;
		private System.Windows.Forms.PictureBox picWeather2;
		private System.Windows.Forms.PictureBox picWeather3;
		private System.Windows.Forms.PictureBox picWeather4;
		private System.Windows.Forms.Panel panelWeather;
		private System.Windows.Forms.Label lblWeather;
		private System.Windows.Forms.Label lblWindSpeed;
		private System.Windows.Forms.Panel panelTemp;
		private System.Windows.Forms.Label lblTemp;
		private System.Windows.Forms.PictureBox picTemp;
		private System.Windows.Forms.LinkLabel lblStation;
		private System.Windows.Forms.PictureBox picHistory;
		private ToolTip toolTip1;
		private PictureBox picRemove;
		private Label lblWindChill;
		private PictureBox picWeatherErr;

		/// <summary>
		/// Keeps the full message from the last SetError call for the error icon's dialog, because
		/// the label adds five leading spaces, appends inner exception messages and can be cut off
		/// with an ellipsis.
		/// </summary>
		private string error = string.Empty;
		private string historyDataDirectory = string.Empty;
		/// <summary>
		/// An empty or null directory hides the history icon.
		/// </summary>
		public string HistoryDataDirectory {
			get {
				return historyDataDirectory;
			}
			set {
				historyDataDirectory = value;
				picHistory.Visible = !string.IsNullOrEmpty(historyDataDirectory);
			}
		}
		private string stationCode = string.Empty;
		private string stationName = string.Empty;
		/// <summary>
		/// Point.Empty converts to PointF (0,0). UpdateLink and the link click handler treat (0,0)
		/// as "no coordinates".
		/// </summary>
		private PointF stationCoordinates = Point.Empty;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if (disposing) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WeatherCtrl));
            this.picStatus = new System.Windows.Forms.PictureBox();
            this.lblWindDir = new System.Windows.Forms.Label();
            this.panelWind = new System.Windows.Forms.Panel();
            this.lblWindSpeed = new System.Windows.Forms.Label();
            this.picWind = new System.Windows.Forms.PictureBox();
            this.picWeather1 = new System.Windows.Forms.PictureBox();
            this.picWeather2 = new System.Windows.Forms.PictureBox();
            this.picWeather3 = new System.Windows.Forms.PictureBox();
            this.picWeather4 = new System.Windows.Forms.PictureBox();
            this.panelWeather = new System.Windows.Forms.Panel();
            this.picWeatherErr = new System.Windows.Forms.PictureBox();
            this.lblWeather = new System.Windows.Forms.Label();
            this.panelTemp = new System.Windows.Forms.Panel();
            this.lblWindChill = new System.Windows.Forms.Label();
            this.picTemp = new System.Windows.Forms.PictureBox();
            this.lblTemp = new System.Windows.Forms.Label();
            this.lblStation = new System.Windows.Forms.LinkLabel();
            this.picHistory = new System.Windows.Forms.PictureBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.picRemove = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picStatus)).BeginInit();
            this.panelWind.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWind)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather4)).BeginInit();
            this.panelWeather.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picWeatherErr)).BeginInit();
            this.panelTemp.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picTemp)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHistory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRemove)).BeginInit();
            this.SuspendLayout();
            // 
            // picStatus
            // 
            resources.ApplyResources(this.picStatus, "picStatus");
            this.picStatus.Name = "picStatus";
            this.picStatus.TabStop = false;
            // 
            // lblWindDir
            // 
            resources.ApplyResources(this.lblWindDir, "lblWindDir");
            this.lblWindDir.Name = "lblWindDir";
            this.toolTip1.SetToolTip(this.lblWindDir, resources.GetString("lblWindDir.ToolTip"));
            // 
            // panelWind
            // 
            this.panelWind.BackColor = System.Drawing.SystemColors.Control;
            this.panelWind.Controls.Add(this.lblWindSpeed);
            this.panelWind.Controls.Add(this.picWind);
            this.panelWind.Controls.Add(this.lblWindDir);
            resources.ApplyResources(this.panelWind, "panelWind");
            this.panelWind.Name = "panelWind";
            // 
            // lblWindSpeed
            // 
            resources.ApplyResources(this.lblWindSpeed, "lblWindSpeed");
            this.lblWindSpeed.Name = "lblWindSpeed";
            this.toolTip1.SetToolTip(this.lblWindSpeed, resources.GetString("lblWindSpeed.ToolTip"));
            // 
            // picWind
            // 
            resources.ApplyResources(this.picWind, "picWind");
            this.picWind.Name = "picWind";
            this.picWind.TabStop = false;
            // 
            // picWeather1
            // 
            resources.ApplyResources(this.picWeather1, "picWeather1");
            this.picWeather1.Name = "picWeather1";
            this.picWeather1.TabStop = false;
            // 
            // picWeather2
            // 
            resources.ApplyResources(this.picWeather2, "picWeather2");
            this.picWeather2.Name = "picWeather2";
            this.picWeather2.TabStop = false;
            // 
            // picWeather3
            // 
            resources.ApplyResources(this.picWeather3, "picWeather3");
            this.picWeather3.Name = "picWeather3";
            this.picWeather3.TabStop = false;
            // 
            // picWeather4
            // 
            resources.ApplyResources(this.picWeather4, "picWeather4");
            this.picWeather4.Name = "picWeather4";
            this.picWeather4.TabStop = false;
            // 
            // panelWeather
            // 
            this.panelWeather.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panelWeather.Controls.Add(this.picWeatherErr);
            this.panelWeather.Controls.Add(this.lblWeather);
            this.panelWeather.Controls.Add(this.picWeather2);
            this.panelWeather.Controls.Add(this.picWeather3);
            this.panelWeather.Controls.Add(this.picWeather4);
            this.panelWeather.Controls.Add(this.picWeather1);
            resources.ApplyResources(this.panelWeather, "panelWeather");
            this.panelWeather.Name = "panelWeather";
            this.panelWeather.Paint += new System.Windows.Forms.PaintEventHandler(this.panelWeather_Paint);
            // 
            // picWeatherErr
            // 
            this.picWeatherErr.Cursor = System.Windows.Forms.Cursors.Hand;
            resources.ApplyResources(this.picWeatherErr, "picWeatherErr");
            this.picWeatherErr.Name = "picWeatherErr";
            this.picWeatherErr.TabStop = false;
            this.picWeatherErr.Click += new System.EventHandler(this.picWeatherErr_Click);
            // 
            // lblWeather
            // 
            resources.ApplyResources(this.lblWeather, "lblWeather");
            this.lblWeather.AutoEllipsis = true;
            this.lblWeather.Name = "lblWeather";
            // 
            // panelTemp
            // 
            this.panelTemp.BackColor = System.Drawing.SystemColors.ControlLight;
            this.panelTemp.Controls.Add(this.lblWindChill);
            this.panelTemp.Controls.Add(this.picTemp);
            this.panelTemp.Controls.Add(this.lblTemp);
            resources.ApplyResources(this.panelTemp, "panelTemp");
            this.panelTemp.Name = "panelTemp";
            // 
            // lblWindChill
            // 
            resources.ApplyResources(this.lblWindChill, "lblWindChill");
            this.lblWindChill.Name = "lblWindChill";
            this.toolTip1.SetToolTip(this.lblWindChill, resources.GetString("lblWindChill.ToolTip"));
            // 
            // picTemp
            // 
            resources.ApplyResources(this.picTemp, "picTemp");
            this.picTemp.Name = "picTemp";
            this.picTemp.TabStop = false;
            // 
            // lblTemp
            // 
            resources.ApplyResources(this.lblTemp, "lblTemp");
            this.lblTemp.Name = "lblTemp";
            this.toolTip1.SetToolTip(this.lblTemp, resources.GetString("lblTemp.ToolTip"));
            // 
            // lblStation
            // 
            this.lblStation.AutoEllipsis = true;
            resources.ApplyResources(this.lblStation, "lblStation");
            this.lblStation.Name = "lblStation";
            this.lblStation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblStation_LinkClicked);
            // 
            // picHistory
            // 
            resources.ApplyResources(this.picHistory, "picHistory");
            this.picHistory.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picHistory.Name = "picHistory";
            this.picHistory.TabStop = false;
            this.toolTip1.SetToolTip(this.picHistory, resources.GetString("picHistory.ToolTip"));
            this.picHistory.Click += new System.EventHandler(this.picHistory_Click);
            // 
            // picRemove
            // 
            resources.ApplyResources(this.picRemove, "picRemove");
            this.picRemove.Cursor = System.Windows.Forms.Cursors.Hand;
            this.picRemove.Name = "picRemove";
            this.picRemove.TabStop = false;
            this.toolTip1.SetToolTip(this.picRemove, resources.GetString("picRemove.ToolTip"));
            this.picRemove.Click += new System.EventHandler(this.picRemove_Click);
            // 
            // WeatherCtrl
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.Controls.Add(this.picRemove);
            this.Controls.Add(this.picHistory);
            this.Controls.Add(this.lblStation);
            this.Controls.Add(this.panelTemp);
            this.Controls.Add(this.panelWeather);
            this.Controls.Add(this.panelWind);
            this.Controls.Add(this.picStatus);
            this.Name = "WeatherCtrl";
            resources.ApplyResources(this, "$this");
            ((System.ComponentModel.ISupportInitialize)(this.picStatus)).EndInit();
            this.panelWind.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picWind)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picWeather4)).EndInit();
            this.panelWeather.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picWeatherErr)).EndInit();
            this.panelTemp.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.picTemp)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picHistory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRemove)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// The station name is the header text before " [" (the first space of the two-space
		/// separator matches, so one space stays on the name). It is escaped and sent with the
		/// coordinates, Y as latitude and X as longitude. ToString uses the current culture, so a
		/// comma decimal separator is replaced, for example 47,5 becomes 47.5.
		/// </summary>
		private void lblStation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e) {
			if( StationCoordinates != Point.Empty ) {
				string name		= Uri.EscapeDataString( lblStation.Text.Substring( 0, lblStation.Text.IndexOf(" [") ) );
				string sUrl		= "http://www.windmaps.example/google/maps/windalarm.php?lat="+StationCoordinates.Y.ToString().Replace(",", ".")+"&lon="+StationCoordinates.X.ToString().Replace(",", ".")+"&name="+name+"&ver="+Application.ProductVersion+"&lang="+System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.ToLower();
				Process.Start( sUrl );
			}
		}

		/// <summary>
		/// Calls to this method are removed from builds that don't define DEBUG.
		/// </summary>
		[Conditional("DEBUG")]
		private void AppendStationCode( string sStationCode ) {
			lblStation.Text += "  ("+StationCode+")";
		}

		/// <summary>
		/// Returns the whole header, including the bracketed timestamp and any shortened name.
		/// </summary>
		public  string	Header {
			get {
				return lblStation.Text;
			}
		}

		public  string	StationCode {
			get {
				return stationCode;
			}
		}

		public  string	StationName {
			get {
				return stationName;
			}
		}

		public PointF	StationCoordinates {
			get {
				return stationCoordinates;
			}
		}

		/// <summary>
		/// targetWidth is the space from the label's left edge to the remove icon, minus the
		/// history icon's width and an 8-pixel margin. DateTime.MinValue and MaxValue both mean
		/// "unknown time" and show a question-mark placeholder.
		/// </summary>
		private void SetHeader( string sStationName, string sStationCode, DateTime dt ) {
			int targetWidth	= picRemove.Location.X - picHistory.Width - lblStation.Location.X - 8;
			lblStation.Text = sStationName;
			if( dt != DateTime.MinValue && dt != DateTime.MaxValue ) {
				lblStation.Text += "  [" + dt.ToString("dd.MM.yyyy HH:mm") + "]";
			}else{
				lblStation.Text += "  [??.??.???? ??:??]";
			}

			// Shortens only names longer than 30 characters and calls itself again until the name
			// fits. The first pass drops one character and adds "..." (a 35-character name becomes
			// 37). Later passes drop four and add "..." back, so each step removes one character
			// (37, 36, 35 ...). The calls end once the header fits or the name is no longer than
			// 30 characters.
			if( lblStation.Width > targetWidth && sStationName.Length > 30 ) {
				if( sStationName.EndsWith("...") ) {
					SetHeader( sStationName.Substring(0, sStationName.Length - 4) + "...", sStationCode, dt );
				}else{
					SetHeader( sStationName.Substring(0, sStationName.Length - 1) + "...", sStationCode, dt );
				}
			}else{
				UpdateLink();
				// The history icon follows the end of the header text, 4 pixels to the right.
				picHistory.Location	= new Point( lblStation.Location.X + lblStation.Width + 4, picHistory.Location.Y );
			}
		}

		/// <summary>
		/// An empty text hides the error icon and clears the description apart from the padding
		/// spaces.
		/// </summary>
		public void SetError( string sText ) {
			error							= sText;
			picWeatherErr.Visible			= !string.IsNullOrEmpty( sText );
			lblWeather.Text					= "     "+sText;
		}

		/// <summary>
		/// Only the outer message is stored for the error dialog. The inner exception messages are
		/// added to the label alone, one per line, outermost first.
		/// </summary>
		public void SetError( Exception e ) {
			SetError( e.Message );
			Exception e2	= e.InnerException;
			while( e2 != null ) {
				lblWeather.Text			   += Environment.NewLine;
				lblWeather.Text			   += e2.Message;
				e2							= e2.InnerException;
			}
		}

		public void SetStatusImage( Image img ) {
			picStatus.Image = img;
		}

		/// <summary>
		/// Update paints the status box at once, so the new icon is visible even while the UI
		/// thread is still busy with other work.
		/// </summary>
		public void SetStatusImage( string name ) {
			SetPictureBox( picStatus, name );
			picStatus.Update();
		}

		/// <summary>
		/// Everything is reset before the null check, so a null report leaves a blank control with
		/// an empty station code, name and coordinates, and no old station's values remain.
		/// </summary>
		public void SetData( Metar metar ) {
			SetError( string.Empty );

			stationCode			= string.Empty;
			stationName			= string.Empty;
			stationCoordinates	= PointF.Empty;

			picWind.Image		= null;
			lblWindDir.Text		= string.Empty;
			lblWindSpeed.Text	= string.Empty;

			picTemp.Image		= null;
			lblTemp.Text		= string.Empty;
			lblWindChill.Text   = string.Empty;

			picWeather1.Image	= null;
			picWeather2.Image	= null;
			picWeather3.Image	= null;
			picWeather4.Image	= null;

			lblWeather.Text		= string.Empty;

			if( metar == null ) {
				return;
			}

			stationName			= metar.StationName;
			stationCode			= metar.StationId;
			stationCoordinates	= metar.Coordinates;


			if( resStrings == null ) {
				resStrings		= new System.Resources.ResourceManager(GetType().Namespace+".strings", Assembly.GetExecutingAssembly());
			}

			// TimeMetar is converted to local time for the header only. SaveData stores TimeMetar
			// itself.
			SetHeader( metar.StationName, metar.StationId, TimeZone.CurrentTimeZone.ToLocalTime(metar.TimeMetar) );

			// For an invalid report only the header, with its time, is shown.
			if( metar.Valid ) {
				Stream st;
				string resName;

				//	Wind-Icon
				resName			= Assembly.GetExecutingAssembly().GetName().Name + ".res.wind_";

				// The icon index is floor(speed / 5), capped at 15: 12 kts gives 2 and 80 kts
				// gives 16, which becomes 15. A negative or NaN speed keeps -1, so the resource
				// name is "wind_-1_".
				int resId		= -1;
				if( metar.WindSpeed >= 0d ) {
					resId		= (int)Math.Floor(metar.WindSpeed/5d);
				}
				if( resId > 15 )	resId = 15;

				resName			+= resId.ToString()+"_";

				// A direction whose remainder modulo 90 lies strictly between 10 and 80 uses the
				// diagonal icon: 135° leaves 45, so diagonal. 95° leaves 5, so the straight icon.
				// NaN fails both tests and gets the straight icon.
				if( metar.WindDirectionDeg % 90d > 10d && metar.WindDirectionDeg % 90d < 80d ) {
					resName		+= "no.ico";
				}else{
					resName		+= "n.ico";
				}

				st				= Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);

				// Each threshold the direction reaches adds a 90° clockwise turn. 135° turns once,
				// 200° twice, and 355° four times, which is back to the start. A NaN direction is
				// not turned, and a missing resource leaves the wind box empty.
				if( st != null ) {
					Image img	= Image.FromStream( st );
					if( metar.WindDirectionDeg >= 80d )		img.RotateFlip(RotateFlipType.Rotate90FlipNone);
					if( metar.WindDirectionDeg >= 170d )	img.RotateFlip(RotateFlipType.Rotate90FlipNone);
					if( metar.WindDirectionDeg >= 260d )	img.RotateFlip(RotateFlipType.Rotate90FlipNone);
					if( metar.WindDirectionDeg >= 350d )	img.RotateFlip(RotateFlipType.Rotate90FlipNone);
					picWind.Image=	img ;
				}

				// With a German UI, E in the direction text becomes O, so "ESE" shows as "OSO".
				if( System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ) {
					lblWindDir.Text	= metar.WindDirectionText.Replace("E", "O");
				}else{
					lblWindDir.Text	= metar.WindDirectionText;
				}
				// The degrees are added only when the direction is known and not negative.
				if( !double.IsNaN(metar.WindDirectionDeg) && metar.WindDirectionDeg >= 0d ) {
					lblWindDir.Text += " (" + metar.WindDirectionDeg.ToString() + "°)";
				}

				lblWindSpeed.Text	= metar.WindSpeed.ToString()+" kts";
				if( !double.IsNaN(metar.WindGusts) ) {
					lblWindSpeed.Text += " (" + metar.WindGusts.ToString() + ")";
				}else{
					lblWindSpeed.Text+= " (-)";
				}

				//	Temp
				if( !double.IsNaN(metar.Temperature) ) {
					// The bands are: up to 10 °C low, above 10 and up to 20 medium, above 20 high.
					// So 10 gives TempLow and 20.5 gives TempHigh.
					if( metar.Temperature <= 10d )	SetPictureBox(picTemp, "TempLow");
					if( metar.Temperature > 10d && metar.Temperature <= 20d )	SetPictureBox(picTemp, "TempMedium");
					if( metar.Temperature > 20d ) SetPictureBox(picTemp, "TempHigh");

					lblTemp.Text				= metar.Temperature.ToString()+" °C";
					// Wind chill is shown only when the temperature is known.
					if( !double.IsNaN(metar.TemperatureWindChill) ) {
						lblWindChill.Text	= "(" + metar.TemperatureWindChill.ToString() + " °C)";
					}
				}

				//	Wetter
				PictureBox[] pictureBoxes	=  new PictureBox[]{ picWeather1, picWeather2, picWeather3, picWeather4 };
				// Icons fill the four boxes in this order: clouds, descriptor, obscuration,
				// precipitation, proximity, other, condition. After four, items still add text but
				// no icon. Intensity adds text only. Pieces are joined with no separator, and a
				// missing resource key adds nothing.
				int posPic				= 0;
				lblWeather.Text			= string.Empty;

				if( metar.Clouds != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.Clouds);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.Clouds );
					}
				}

				// A single-space intensity means moderate.
				if( metar.WeatherIntensity == " " ) {
					lblWeather.Text	+= resStrings.GetString("MODERATE");
				}
				if( metar.WeatherIntensity == "+" ) {
					lblWeather.Text	+= resStrings.GetString("PLUS");
				}
				if( metar.WeatherIntensity == "-" ) {
					lblWeather.Text	+= resStrings.GetString("MINUS");
				}
				if( metar.WeatherDescriptor != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherDescriptor);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherDescriptor );
					}
				}
				if( metar.WeatherObscuration != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherObscuration);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherObscuration );
					}
				}
				if( metar.WeatherPrecipitation != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherPrecipitation);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherPrecipitation );
					}
				}
				if( metar.WeatherProximity != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherProximity);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherProximity );
					}
				}
				if( metar.WeatherOther != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherOther);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherOther );
					}
				}
				if( metar.WeatherCondition != string.Empty ) {
					lblWeather.Text	+= resStrings.GetString(metar.WeatherCondition);
					if( posPic < 4 ) {
						SetPictureBox( pictureBoxes[posPic++], metar.WeatherCondition );
					}
				}


				// The second line holds pressure and humidity. The separator is added only after a
				// pressure: both give "pressure, humidity ", and humidity alone gives "humidity ".
				lblWeather.Text		+= Environment.NewLine;
				string sUnitSeparator	= string.Empty;
				if( !double.IsNaN(metar.Pressure) ) {
					lblWeather.Text		+= string.Format(resStrings.GetString("PRESSURE_HPA"), metar.Pressure);
					sUnitSeparator		= ", ";
				}
				if( !double.IsNaN(metar.Humidity) ) {
					lblWeather.Text		+= sUnitSeparator;
					lblWeather.Text		+= string.Format(resStrings.GetString("HUMIDITY_REL"), metar.Humidity);
					lblWeather.Text		+= " ";
				}
			}
		}

		/// <summary>
		/// HistoryDataDirectory must be set to a non-empty path first, or CreateDirectory throws.
		/// The XML wrapper is written only once per station, and later calls only append to the
		/// .data file.
		/// </summary>
		public  void	SaveData( Metar metar ) {
			//	Ordner anlegen
			if( !Directory.Exists(historyDataDirectory) ) {
				Directory.CreateDirectory(historyDataDirectory);
			}

			//	XML
			if( !File.Exists(Path.Combine(historyDataDirectory, metar.StationId + ".xml")) ) {
				// The wrapper declares an external entity "data" that points to the station's
				// .data file and places &data; inside <station>. A parser that expands the entity
				// sees every appended <data> element there. The .data file on its own has many
				// root elements and is not a complete document.
				StreamWriter swXml	= File.CreateText( Path.Combine(historyDataDirectory, metar.StationId + ".xml"));
				swXml.WriteLine("<?xml version=\"1.0\"?>");
				swXml.WriteLine("<!DOCTYPE weatherlog [");
				swXml.WriteLine("<!ENTITY data");
				swXml.WriteLine(" SYSTEM \""+metar.StationId+".data\">");
				swXml.WriteLine("]>");
				swXml.WriteLine("<station>");
				swXml.WriteLine("<id>");
				// Removing angle brackets (and escaping '&' in the name) stops the id and name from
				// breaking the hand-written XML. The id is also used in the entity declaration and in
				// file names.
				swXml.WriteLine( metar.StationId.Replace("<", "").Replace(">", "") );
				swXml.WriteLine("</id>");
				swXml.WriteLine("<name>");
				swXml.WriteLine(metar.StationName.Replace("&", "&amp;").Replace("<", "").Replace(">", "") );
				swXml.WriteLine("</name>");
				swXml.WriteLine("&data;");
				swXml.WriteLine("</station>");
				swXml.Close();
			}

			//	DATA
			string filename		= Path.Combine(historyDataDirectory, metar.StationId + ".data");

			// Appends only when the report is newer than the file's last write time. That time is
			// then set to the report time below, so it acts as a marker for the last saved
			// reading and repeated polling doesn't store the same reading twice. (Mono cannot set
			// a file's creation time.)
			if( !File.Exists(filename) || metar.TimeMetar > File.GetLastWriteTime(filename)) {
				//	wetterdaten speichern
				XmlTextWriter xwrMetarDest	= new XmlTextWriter( File.AppendText( filename) );
				xwrMetarDest.WriteStartElement("data");
				xwrMetarDest.WriteElementString("DateTime",					metar.TimeMetar.ToString("s", CultureInfo.InvariantCulture) );
				if( metar.Clouds.Length > 0 )				xwrMetarDest.WriteElementString("Clouds",					metar.Clouds );
				if( !double.IsNaN(metar.Precipitation) )	xwrMetarDest.WriteElementString("precipitation",			metar.Precipitation.ToString(CultureInfo.InvariantCulture) );
				if( metar.report_mod.Length>0 )				xwrMetarDest.WriteElementString("report_mod",				metar.report_mod );
				if( metar.type.Length > 0 )					xwrMetarDest.WriteElementString("type",						metar.type );
				if( !double.IsNaN(metar.Temperature) )		xwrMetarDest.WriteElementString("Temperature",				metar.Temperature.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.Visibility) )		xwrMetarDest.WriteElementString("Visibility",				metar.Visibility.ToString(CultureInfo.InvariantCulture) );
				if( metar.WeatherCondition.Length>0 )		xwrMetarDest.WriteElementString("WeatherCondition",			metar.WeatherCondition );
				if( metar.WeatherDescriptor.Length>0 )		xwrMetarDest.WriteElementString("WeatherDescriptor",		metar.WeatherDescriptor );
				if( metar.WeatherIntensity.Length>0 )		xwrMetarDest.WriteElementString("WeatherIntensity",			metar.WeatherIntensity );
				if( metar.WeatherObscuration.Length>0 )		xwrMetarDest.WriteElementString("WeatherObscuration",		metar.WeatherObscuration );
				if( metar.WeatherOther.Length>0 )			xwrMetarDest.WriteElementString("WeatherOther",				metar.WeatherOther );
				if( metar.WeatherPrecipitation.Length>0 )	xwrMetarDest.WriteElementString("WeatherPrecipitation",		metar.WeatherPrecipitation );
				if( metar.WeatherProximity.Length>0 )		xwrMetarDest.WriteElementString("WeatherProximity",			metar.WeatherProximity );
				if( !double.IsNaN(metar.WindDirectionBegin) )			xwrMetarDest.WriteElementString("WindDirectionBegin",		metar.WindDirectionBegin.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.WindDirectionDeg) )				xwrMetarDest.WriteElementString("WindDirectionDeg",		metar.WindDirectionDeg.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.WindDirectionEnd) )				xwrMetarDest.WriteElementString("WindDirectionEnd",		metar.WindDirectionEnd.ToString(CultureInfo.InvariantCulture) );
				if( metar.WindDirectionText.Length>0 )		xwrMetarDest.WriteElementString("WindDirectionText",		metar.WindDirectionText );
				if( !double.IsNaN(metar.WindGusts) )		xwrMetarDest.WriteElementString("WindGusts",				metar.WindGusts.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.WindSpeed) )		xwrMetarDest.WriteElementString("WindSpeed",				metar.WindSpeed.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.Humidity) )			xwrMetarDest.WriteElementString("Humidity",					metar.Humidity.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.Pressure) )			xwrMetarDest.WriteElementString("Pressure",					metar.Pressure.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.TemperatureDewPoint) )	xwrMetarDest.WriteElementString("DewPoint",				metar.TemperatureDewPoint.ToString(CultureInfo.InvariantCulture) );
				if( !double.IsNaN(metar.TemperatureWindChill) )	xwrMetarDest.WriteElementString("WindChill",			metar.TemperatureWindChill.ToString(CultureInfo.InvariantCulture) );
				if( metar.Remarks.Length>0 )				xwrMetarDest.WriteElementString("Remarks",					metar.Remarks );

				// CDATA keeps the raw coded report without escaping its characters.
				if( metar.Coded.Length>0 ) {
					xwrMetarDest.WriteStartElement("metar");
					xwrMetarDest.WriteCData( metar.Coded );
					xwrMetarDest.WriteEndElement();
				}

				xwrMetarDest.WriteEndElement();
				xwrMetarDest.WriteRaw( Environment.NewLine );
				xwrMetarDest.Close();
				// This runs after Close so that the writer's own update of the file time cannot
				// overwrite the report time set here.
				File.SetLastWriteTime( filename, metar.TimeMetar );
			}
		}

		/// <summary>
		/// The stylesheet must be next to the executable; if it is missing, a message is shown and
		/// nothing else happens. Each run overwrites the station's HTML file, and any failure while
		/// parsing, transforming or opening shows only the exception message.
		/// </summary>
		public void GenerateReport(DateTime dt) {
			string strXmlPath			= Path.Combine( HistoryDataDirectory, StationCode + ".xml" );
			string strHtmlFilename		= Path.Combine( HistoryDataDirectory, StationCode + ".html" );
			string strXslFilename		= Path.Combine( Application.StartupPath, "date2html.xsl" );

			if( !File.Exists(strXslFilename) ) {
				MessageBox.Show( this, string.Format( resStrings.GetString("ERR_APPFILE_NOTFOUND"), "date2html.xsl" ), "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Stop );
				return;
			}

			try {
				XmlReaderSettings xSettings	= new XmlReaderSettings();
				xSettings.DtdProcessing		= DtdProcessing.Parse;
				xSettings.XmlResolver		= new XmlUrlResolver();
				XPathDocument docXml;
				using( XmlReader xReader = XmlReader.Create( strXmlPath, xSettings ) ) {
					docXml				= new XPathDocument( xReader );
				}
				XslCompiledTransform xTran	= new XslCompiledTransform();
				xTran.Load( strXslFilename );

				XsltArgumentList xArg	= new XsltArgumentList();
				// The stylesheet gets the chosen day as a "date" parameter in yyyy-MM-dd form, for
				// example 2024-03-07 style, without a time part.
				xArg.AddParam( "date", "", dt.ToString("yyyy-MM-dd") );

				// A null encoding makes the writer use UTF-8.
				using( XmlTextWriter xwr = new XmlTextWriter( strHtmlFilename, null ) ) {
					xTran.Transform( docXml, xArg, xwr );
				}

				ProcessStartInfo procStartInfo	= new ProcessStartInfo();
				procStartInfo.Verb				= "open";
				procStartInfo.FileName			= strHtmlFilename;
				// The "open" verb gives the HTML file to whatever program the shell has registered
				// for it.
				Process.Start( procStartInfo );
			}catch( Exception e ) {
				MessageBox.Show( e.Message );
			}
		}

		private void picHistory_Click(object sender, EventArgs e) {
			FormDateTimePicker frm = new FormDateTimePicker();
			// The picker opens in screen coordinates, just to the right of the history icon. Any
			// result other than OK does nothing.
			frm.Location		= this.PointToScreen( new Point(picHistory.Location.X+picHistory.Width, picHistory.Location.Y) );
			if( frm.ShowDialog(this) != System.Windows.Forms.DialogResult.OK ) {
				return;
			}

			GenerateReport( frm.SelectedValue );
		}

		/// <summary>
		/// If no .data file exists, the control is removed without asking and any wrapper file
		/// stays. Cancel keeps everything. No removes the control but keeps the files. Yes deletes
		/// the data, then the wrapper. A failed delete is reported, but the control is still
		/// removed.
		/// </summary>
		private void picRemove_Click(object sender, EventArgs e) {
			string strDataPath			= Path.Combine( HistoryDataDirectory, StationCode + ".data" );
			string strXmlPath			= Path.Combine( HistoryDataDirectory, StationCode + ".xml" );

			if( File.Exists( strDataPath ) ) {
				DialogResult result = MessageBox.Show(this, resStrings.GetString("ASK_DELETE_DATA"), "WindAlarm", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
				if(result == DialogResult.Cancel)	return;
				if(result==DialogResult.Yes) {
					try {
						File.Delete( strDataPath );
						if( File.Exists( strXmlPath ) ) {
							File.Delete(strXmlPath);
						}
					}catch( Exception ex ) {
						MessageBox.Show( ex.Message );
					}
				}
			}

			Parent.Controls.Remove(this);
		}

		private void panelWeather_Paint(object sender, PaintEventArgs e) {

		}

		/// <summary>
		/// Shows the full stored error text, not the padded and possibly cut-off label text.
		/// </summary>
		private void picWeatherErr_Click(object sender, EventArgs e) {
			MessageBox.Show(this, error, "WindAlarm", MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}
	}
}
