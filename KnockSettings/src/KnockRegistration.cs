/*
 * Takes a code and passes it to LicenceServer.CheckCode. The dialog closes with OK if the code is
 * accepted; otherwise it shows a warning and stays open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace KnockSettings
{
	/// <summary>
	/// Takes a registration code and has the licence server check it. Nothing is written here.
	/// </summary>
	public class KnockRegistration : System.Windows.Forms.Form
	{
		private Label codeLabel = new Label();
		private TextBox codeBox = new TextBox();
		private Button registerButton = new Button();
		private Button cancelButton = new Button();

		public KnockRegistration()
		{
			Text = "Registration";
			ClientSize = new Size(320,100);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			codeLabel.Text = "Registration code:";
			codeLabel.SetBounds(10,10,300,20);
			codeBox.SetBounds(10,32,300,20);
			registerButton.Text = "&Register";
			registerButton.SetBounds(140,64,80,28);
			registerButton.Click += new EventHandler(registerButton_Click);
			cancelButton.Text = "Cancel";
			cancelButton.SetBounds(230,64,80,28);
			cancelButton.DialogResult = DialogResult.Cancel;
			AcceptButton = registerButton;
			// Escape and the Cancel button close the dialog with Cancel and skip any check.
			CancelButton = cancelButton;
			Controls.AddRange(new Control[]{codeLabel,codeBox,registerButton,cancelButton});
		}

		/// <summary>
		/// The Register button carries no DialogResult, so the dialog stays open unless this
		/// handler sets one.
		/// </summary>
		private void registerButton_Click(object sender, EventArgs e)
		{
			if(LicenceServer.CheckCode(codeBox.Text))
			{
				// Setting DialogResult closes the modal dialog and returns OK to the caller.
				DialogResult = DialogResult.OK;
			}
			else
			{
				MessageBox.Show("The registration code was not accepted.","Registration",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			}
		}
	}
}
