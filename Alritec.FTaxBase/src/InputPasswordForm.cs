using System.Windows.Forms;

namespace Alritec.FTaxBase
{
	/// <summary>
	/// Asks for the card's password.
	/// </summary>
	public class InputPasswordForm : Form
	{
		private readonly Label caption = new Label();

		private readonly TextBox password = new TextBox();

		/// <summary>
		/// Enter and Esc act as OK and Cancel. Each button's DialogResult closes the form when it
		/// is shown with ShowDialog.
		/// </summary>
		public InputPasswordForm()
		{
			Text = "金税设备口令";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			Width = 320;
			Height = 150;
			caption.SetBounds(12, 12, 280, 20);
			caption.Text = "输入金税设备口令";
			password.SetBounds(12, 36, 280, 20);
			password.UseSystemPasswordChar = true;
			Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK };
			ok.SetBounds(136, 70, 75, 25);
			Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
			cancel.SetBounds(217, 70, 75, 25);
			Controls.AddRange(new Control[] { caption, password, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		public void SetCaption(string text)
		{
			caption.Text = text;
		}

		/// <summary>
		/// Returns the text exactly as typed, untrimmed, or empty if nothing was entered.
		/// </summary>
		public string GetPassword()
		{
			return password.Text;
		}

		public void SetPassword(string text)
		{
			password.Text = text;
		}
	}
}
