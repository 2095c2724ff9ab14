/*
 * Shows the running assembly's name in bold and its version, both read once in the constructor
 * from the assembly that holds this form, with one button that closes the dialog.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace KnockSettings
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class AboutBox : System.Windows.Forms.Form
	{
		private Label nameLabel = new Label();
		private Label versionLabel = new Label();
		private Button okButton = new Button();

		public AboutBox()
		{
			// The window title, the bold label and the version line all come from this single
			// lookup.
			AssemblyName assembly = typeof(AboutBox).Assembly.GetName();
			Text = "About " + assembly.Name;
			ClientSize = new Size(260,110);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			nameLabel.Text = assembly.Name;
			nameLabel.Font = new Font(Font,FontStyle.Bold);
			nameLabel.SetBounds(10,10,240,20);
			versionLabel.Text = "Version " + assembly.Version;
			versionLabel.SetBounds(10,34,240,20);
			okButton.Text = "OK";
			okButton.SetBounds(170,72,80,28);
			okButton.DialogResult = DialogResult.OK;
			// The same button serves as both accept and cancel button, so Enter and Escape both
			// end the dialog with OK.
			AcceptButton = okButton;
			CancelButton = okButton;
			Controls.AddRange(new Control[]{nameLabel,versionLabel,okButton});
		}
	}
}
