using System;
using System.Drawing;
using System.Windows.Forms;

namespace KnockUtilities
{
	/// <summary>
	/// The progress window of a repair or restore: a message, the progress through the current
	/// table and the progress of the whole run.
	/// </summary>
	public class StatusForm : System.Windows.Forms.Form
	{
		private Label messageLabel = new Label();
		private ProgressBar progressBar = new ProgressBar();
		private ProgressBar restoreBar = new ProgressBar();

		public StatusForm()
		{
			Text = "Status";
			ClientSize = new Size(320,100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			messageLabel.SetBounds(10,10,300,20);
			progressBar.SetBounds(10,38,300,20);
			restoreBar.SetBounds(10,66,300,20);
			Controls.AddRange(new Control[]{messageLabel,progressBar,restoreBar});
		}

		public string Message {set {messageLabel.Text = value;}}
		public int ProgressMinValue {set {progressBar.Minimum = value;}}
		public int ProgressMaxValue {set {progressBar.Maximum = value;}}
		public int ProgressCurrentValue {set {progressBar.Value = value;}}
		public int RestoreBarMin {set {restoreBar.Minimum = value;}}
		public int RestoreBarMax {set {restoreBar.Maximum = value;}}
		public int RestoreBarCurrent {set {restoreBar.Value = value;}}
	}
}
