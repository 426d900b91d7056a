/*
 * Shows the shared simulation log by copying its whole text into logTextBox every two seconds and
 * moving the caret to the end.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace MDSharp
{
	/// <summary>
	/// Interaction logic for SimLogWindow.xaml
	/// </summary>
	public partial class SimLogWindow : Window
	{
		private StringBuilder log;
		
		public SimLogWindow(StringBuilder text)
		{
			InitializeComponent();
			
			log = text;
			
			// DispatcherTimer ticks on the UI thread, so setLogText can touch logTextBox directly.
			DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
			
			timer.Interval = TimeSpan.FromMilliseconds(2000);
			timer.Tick += new System.EventHandler(this.setLogText);
			timer.Start();
		}
		
		public void setLogText(Object sender, System.EventArgs e)
		{
			
			// Same lock as Log, so the copy never sees a half-written append.
			lock(log) {
			
				logTextBox.Text = log.ToString();
			}
			
			logTextBox.Select(logTextBox.Text.Length, 0);
	 			
			return;
		}
	}
}
