using System;
using System.Windows.Forms;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// The card's messages to the user: prompts, yes/no questions and a wait box that does not block.
	/// </summary>
	public static class MessageShow
	{
		private static Form waitForm;

		public static void PromptDlg(string message, string title)
		{
			MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public static bool ConfirmDlg(string message)
		{
			return ConfirmDlg(message, "提示");
		}

		public static bool ConfirmDlg(string message, string title)
		{
			return MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		/// <summary>
		/// Shows the wait box with this message, or changes its message. Where no display can be
		/// had the wait goes on without the box.
		/// </summary>
		public static void MsgWait(string message)
		{
			try
			{
				if (waitForm == null || waitForm.IsDisposed)
				{
					waitForm = new Form();
					waitForm.FormBorderStyle = FormBorderStyle.FixedDialog;
					waitForm.ControlBox = false;
					waitForm.StartPosition = FormStartPosition.CenterScreen;
					waitForm.Width = 320;
					waitForm.Height = 100;
					waitForm.Controls.Add(new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter });
				}
				waitForm.Controls[0].Text = message;
				waitForm.Show();
				Application.DoEvents();
			}
			catch (TypeInitializationException)
			{
				waitForm = null;
			}
		}

		/// <summary>Closes the wait box.</summary>
		public static void MsgWait()
		{
			if (waitForm != null)
			{
				waitForm.Close();
				waitForm.Dispose();
				waitForm = null;
			}
		}
	}
}
