// Stand-in for the activation dialog of the program's licence library LicenceTester (its
// maker's own: not available). A Windows Forms dialog that shows the licence error; its
// Activate button checks the licence again, which this stand-in always refuses, and shows
// the refusal. Nothing in it makes the licence pass.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LicenceTester
{
	public class Activation : Form
	{
		private readonly Label _messageLabel;

		/// <param name="licenceRequired">Whether the program cannot run without a licence (shown in the title).</param>
		/// <param name="trialOffered">Whether a trial may be offered; this stand-in offers none.</param>
		/// <param name="errorText">The licence error to show.</param>
		public Activation(bool licenceRequired, bool trialOffered, string errorText)
		{
			Text = licenceRequired ? "Licence required" : "Licence";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size(420, 160);

			_messageLabel = new Label
			{
				Name = "messageLabel",
				Text = errorText ?? "",
				Location = new Point(12, 12),
				Size = new Size(396, 96)
			};
			Button activateButton = new Button
			{
				Name = "activateButton",
				Text = "Activate",
				Location = new Point(232, 120),
				Size = new Size(85, 28)
			};
			activateButton.Click += ActivateButton_Click;
			Button closeButton = new Button
			{
				Name = "closeButton",
				Text = "Close",
				Location = new Point(323, 120),
				Size = new Size(85, 28),
				DialogResult = DialogResult.Cancel
			};
			Controls.Add(_messageLabel);
			Controls.Add(activateButton);
			Controls.Add(closeButton);
			AcceptButton = activateButton;
			CancelButton = closeButton;
		}

		/// <summary>Tries to activate: the licence refuses, and the dialog shows why.</summary>
		private void ActivateButton_Click(object sender, EventArgs e)
		{
			Licence licence = new Licence();
			licence.Verify(false);
			_messageLabel.Text = licence.LastErrorInReadableForm;
		}
	}
}
