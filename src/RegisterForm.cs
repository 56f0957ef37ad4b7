using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The login dialog's link to a new account: takes the name and password of the account made on
/// the service's site (the services have no call that registers one) and signs it in, so that the
/// user holds a session as after a login.
/// </summary>
internal sealed class RegisterForm : Form
{
    private readonly TextBox userName = new TextBox();
    private readonly TextBox password = new TextBox();
    private bool registered;

    internal RegisterForm()
    {
        Text = "Register";
        ClientSize = new Size(300, 120);
        StartPosition = FormStartPosition.CenterParent;
        userName.Location = new Point(12, 15);
        userName.Width = 276;
        password.Location = new Point(12, 45);
        password.Width = 276;
        password.UseSystemPasswordChar = true;
        Button ok = new Button();
        ok.Text = "OK";
        ok.Location = new Point(132, 85);
        ok.Click += new System.EventHandler(OkClick);
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.Location = new Point(213, 85);
        Controls.Add(userName);
        Controls.Add(password);
        Controls.Add(ok);
        Controls.Add(cancel);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    /// <summary>
    /// Signs the account in; the form closes only when the service knows it.
    /// </summary>
    private void OkClick(object sender, System.EventArgs e)
    {
        AudioText.OtherService.OtherWS account = new AudioText.OtherService.OtherWS();
        account.CookieContainer = new System.Net.CookieContainer();
        try
        {
            registered = account.AuthenticateUser(GetUsername(), password.Text.Trim());
        }
        catch (System.Exception ex)
        {
            MessageBox.Show(ex.Message);
            return;
        }
        if (!registered)
        {
            MessageBox.Show("The service does not know this name and password.");
            return;
        }
        AppState.cookieJar = account.CookieContainer;
        DialogResult = DialogResult.OK;
    }

    internal bool IsRegistered()
    {
        return registered;
    }

    internal string GetUsername()
    {
        return userName.Text.Trim();
    }
}
