// Stand-in for Skybound.VisualStyles (outside code, not to be had here): only the member that
// Main calls. It hands on to Application.EnableVisualStyles and returns a context for its using.
using System;
using System.Windows.Forms;

namespace Skybound.VisualStyles
{
	public sealed class VisualStyleContext : IDisposable
	{
		private VisualStyleContext() {
		}

		public static VisualStyleContext Create() {
			Application.EnableVisualStyles();
			return new VisualStyleContext();
		}

		public void Dispose() {
		}
	}
}
