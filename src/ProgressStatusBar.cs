using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindAlarm
{
	/// <summary>
	/// An owner-drawn status bar panel that shows a progress bar behind its text.
	/// </summary>
	public class ProgressPanel : StatusBarPanel
	{
		public int Minimum = 0;
		public int Maximum = 100;
		public int Value = 0;
	}

	/// <summary>
	/// A status bar that draws its ProgressPanels.
	/// </summary>
	public class ProgressStatusBar : StatusBar
	{
		/// <summary>
		/// Sets the panel's value and repaints at once, since the caller keeps the UI thread busy.
		/// </summary>
		public void UpdateValue(ProgressPanel panel, int value) {
			panel.Value = value;
			Refresh();
		}

		protected override void OnDrawItem(StatusBarDrawItemEventArgs sbdevent) {
			ProgressPanel panel = sbdevent.Panel as ProgressPanel;
			if (panel != null) {
				Rectangle rc = sbdevent.Bounds;
				int range = panel.Maximum - panel.Minimum;
				if (range > 0 && panel.Value > panel.Minimum) {
					int width = rc.Width * Math.Min(panel.Value - panel.Minimum, range) / range;
					sbdevent.Graphics.FillRectangle(SystemBrushes.Highlight, rc.X, rc.Y, width, rc.Height);
				}
				TextRenderer.DrawText(sbdevent.Graphics, panel.Text, Font, rc, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
			}
			base.OnDrawItem(sbdevent);
		}
	}
}
