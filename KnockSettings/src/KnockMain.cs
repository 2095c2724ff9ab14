using System;
using System.Windows.Forms;

namespace KnockSettings
{
	public delegate void KnockMainEventHandler(object sender, KnockMainEventArgs e);

	/// <summary>
	/// What the settings window tells its listener: command 1 saved, command 0 closed.
	/// </summary>
	public class KnockMainEventArgs : EventArgs
	{
		public int command;
		public string message;
		public int status;

		public KnockMainEventArgs(int command, string message, int status)
		{
			this.command = command;
			this.message = message;
			this.status = status;
		}
	}

	public class KnockMain
	{
		/// <summary>
		/// Runs the settings window and, in place of the main program, writes each event it sends.
		/// </summary>
		[STAThread]
		static void Main()
		{
			KnockSettings mySettings = new KnockSettings();
			mySettings.SavedEvent += new KnockMainEventHandler(OnSavedEvent);
			Application.Run(mySettings);
		}

		static void OnSavedEvent(object sender, KnockMainEventArgs e)
		{
			Console.WriteLine("command=" + e.command + " message=" + e.message + " status=" + e.status);
		}
	}
}
