using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// The login dialog's link to a new account: takes the name of the account made on the service's
/// site (the services have no call that registers one).
/// </summary>
internal sealed class RegisterForm : Form
{
    private readonly TextBox userName = new TextBox();

    internal RegisterForm()
    {
        Text = "Register";
        ClientSize = new Size(300, 90);
        StartPosition = FormStartPosition.CenterParent;
        userName.Location = new Point(12, 15);
        userName.Width = 276;
        Button ok = new Button();
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        ok.Location = new Point(132, 55);
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        cancel.Location = new Point(213, 55);
        Controls.Add(userName);
        Controls.Add(ok);
        Controls.Add(cancel);
        AcceptButton = ok;
        CancelButton = cancel;
    }

    internal bool IsRegistered()
    {
        return DialogResult == DialogResult.OK && GetUsername().Length > 0;
    }

    internal string GetUsername()
    {
        return userName.Text.Trim();
    }
}
