using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The login dialog's change-password link (open while the user is logged in): a new password
/// typed twice, which the account service then takes for the user of the session.
/// </summary>
internal sealed class ChangePasswordForm : Form
{
    private readonly TextBox password = new TextBox();
    private readonly TextBox repeat = new TextBox();

    internal ChangePasswordForm()
    {
        Text = "Change password";
        ClientSize = new Size(300, 120);
        StartPosition = FormStartPosition.CenterParent;
        password.UseSystemPasswordChar = repeat.UseSystemPasswordChar = true;
        password.Location = new Point(12, 15);
        repeat.Location = new Point(12, 45);
        password.Width = repeat.Width = 276;
        Button ok = new Button();
        ok.Text = "OK";
        ok.Location = new Point(213, 85);
        ok.Click += delegate
        {
            if (password.Text.Length == 0 || password.Text != repeat.Text)
            {
                MessageBox.Show("The two passwords differ.");
                return;
            }
            AudioText.OtherService.OtherWS account = new AudioText.OtherService.OtherWS();
            account.CookieContainer = AppState.cookieJar;
            try
            {
                account.ChangePassword(password.Text);
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            DialogResult = DialogResult.OK;
        };
        Controls.Add(password);
        Controls.Add(repeat);
        Controls.Add(ok);
        AcceptButton = ok;
    }
}
