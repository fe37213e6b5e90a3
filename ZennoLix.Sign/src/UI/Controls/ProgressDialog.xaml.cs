/*
 * Shows progress in an owned window: a percentage bar and label, an optional cancel button, and a
 * log area inside an expander. Callers build it through Create, which sets owner, message and
 * title. When a countdown is given, a one-shot timer closes the window after that many seconds,
 * marshalling the close onto the application dispatcher. Done completes the bar.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Controls
{
	/// <summary>
	/// Interaction logic for ProgressDialog.xaml
	/// </summary>
	public partial class ProgressDialog : Window
	{

		/// <summary>
		/// The getter truncates the bar value to int; the setter also writes the label, e.g. 42
		/// shows "42%".
		/// </summary>
		public int Progress 
		{
			get 
			{
				return (int)progressBar.Value; 
			}
			set
			{
				progressBar.Value = value;
				lblProgress.Content = value.ToString() + "%";
			}
		}

		int _downCountSecond;

		public string Message { get; set; }

		public bool IsProgressBarIndeterminate
		{ 
			set { progressBar.IsIndeterminate = value; }
		}

		public bool CancalButtonVisibility
		{ 
			set { btnCancel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
		}

		public bool LogExpenderVisibility
		{
			set 
			{
				ex_progressLog.Visibility = value ? Visibility.Visible : Visibility.Collapsed; 
				ex_progressLog.IsExpanded = value;
			}
		}

		/// <summary>
		/// A null title leaves the window's default title; downCountSecond of zero or less disables
		/// the auto-close.
		/// </summary>
		public static ProgressDialog Create(Window owner, string title, string message,int downCountSecond = 0)
		{
			ProgressDialog prog = new ProgressDialog(downCountSecond);
			prog.Owner = owner;
			prog.Message = message;
			if (title != null)
			{
				prog.Title = title;
			}
			return prog;
		}

		private ProgressDialog(int downCountSecond = 0)
		{
			this.InitializeComponent();
			this.lblProgress.Content = string.Empty;
			this.tb_progressLog.Text = string.Empty;
			this._downCountSecond = downCountSecond;
			this.DataContext = this;
			if (this._downCountSecond > 0)
			{
				// AutoReset false makes the timer fire once; the interval is in milliseconds, so 5
				// seconds becomes 5000.
				System.Timers.Timer downCountTimer = new System.Timers.Timer();
				downCountTimer.AutoReset = false;
				downCountTimer.Interval = downCountSecond * 1000;
				downCountTimer.Elapsed +=new ElapsedEventHandler(downCountTimer_Elapsed);
				downCountTimer.Start();
			}
		}


		void downCountTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			// Elapsed runs on a thread-pool thread, so Close is invoked on the UI dispatcher,
			// blocking the timer thread until it runs.
			Application.Current.Dispatcher.Invoke(new Action(() => { this.Close(); }));
		}

		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		public void UpdateLog(string log)
		{
			// Each entry is prefixed with a newline, so the first entry follows a blank first
			// line.
			tb_progressLog.Text += "\n" +  log;
			this.sv_Log.ScrollToBottom();
		}

		/// <summary>
		/// Sets the bar directly rather than through Progress, so the percentage label keeps its
		/// last text.
		/// </summary>
		public void Done()
		{
			progressBar.IsIndeterminate = false;
			progressBar.Value = 100;
		}

		private void ex_progressLog_Expanded(object sender, RoutedEventArgs e)
		{
			ex_progressLog.Height = 200;
		}

		private void ex_progressLog_Collapsed(object sender, RoutedEventArgs e)
		{
			// NaN restores automatic height after the fixed 200 used while expanded.
			ex_progressLog.Height = double.NaN;
		}
	}
}
