/*
 * Collects an account name and password, checks them with the OtherWS web service on a background
 * thread, and closes with DialogResult.OK on success. OkButtonClick starts AuthenticateWorker and
 * a UI timer that animates the progress bar. The worker reads the text boxes through Invoke and
 * shares AppState.cookieJar with the service, so session cookies persist. It hands the result back
 * through BeginInvoke, which stops the timer and may save the credentials. When
 * AppState.isLoggedIn is already set, the input controls start disabled and only the
 * password-change and logout links remain useful.
 */
using System;
using System.Windows.Forms;
using System.Net;
using AudioText.OtherService;
using System.Threading;

sealed class LoginDialog : Form
{
    /// <summary>
    /// Pair loaded at startup when RememberLogin is on; AuthenticateWorker compares against it so
    /// an unchanged pair is not written again.
    /// </summary>
    private string savedAccount = String.Empty;
    private string savedPassword = String.Empty;
    private System.ComponentModel.IContainer components;
    private Label lblAccount;
    private TextBox txtAccount;
    private TextBox txtPassword;
    private Button okButton;
    private Button cancelButton;
    private Label lblID;
    private Label lblPassword;
    private LinkLabel lblCreateAccount;
    private CheckBox chkSaveAccount;
    private LinkLabel lblClearSaveAccount;
    private LinkLabel lblHelp;
    private ProgressBar progress;
    private MainForm mainForm;
    /// <summary>
    /// Set by AuthenticateWorker on its background thread or by CreateAccountLinkClicked, and read
    /// by callers through IsAuthenticated.
    /// </summary>
    private bool authenticated;

    private Thread loginThread;
    private System.Windows.Forms.Timer progressTimer;
    private int progressValue;

    internal LoginDialog(MainForm owner)
    {
        this.mainForm = owner;

        this.InitializeComponent();

        this.txtAccount.Focus();

        if (AppState.isLoggedIn)
        {
            this.txtPassword.Enabled = false;
            this.txtAccount.Enabled = false;
            this.okButton.Enabled = false;
            this.lblCreateAccount.Enabled = false;
        }
        else
        {
            this.lblClearSaveAccount.Enabled = false;
            if (AppState.settings.RememberLogin)
            {
                this.chkSaveAccount.Checked = true;
                DatabaseAccess.ReadRecentEntry(ref this.savedAccount, ref this.savedPassword);
                // The boxes are filled only when a saved account name came back; the password is
                // copied alongside it.
                if (this.savedAccount.Length > 0)
                {
                    this.txtAccount.Text = this.savedAccount;
                    this.txtPassword.Text = this.savedPassword;
                }
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // Stops a login still running before the form goes away, because the worker later calls
        // Invoke and BeginInvoke on this form; any exception here is swallowed.
        if (this.loginThread != null)
        {
            try
            {
                if (this.loginThread.ThreadState == System.Threading.ThreadState.Running)
                {
                    this.loginThread.Abort();
                    this.loginThread.Join();
                }
                this.loginThread = null;
            }
            catch (Exception)
            {
            }
        }

        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region "Windows-Generated Code"

    private void InitializeComponent()
    {
        this.lblAccount = new System.Windows.Forms.Label();
        this.txtAccount = new System.Windows.Forms.TextBox();
        this.txtPassword = new System.Windows.Forms.TextBox();
        this.okButton = new System.Windows.Forms.Button();
        this.cancelButton = new System.Windows.Forms.Button();
        this.lblID = new System.Windows.Forms.Label();
        this.lblPassword = new System.Windows.Forms.Label();
        this.lblCreateAccount = new System.Windows.Forms.LinkLabel();
        this.chkSaveAccount = new System.Windows.Forms.CheckBox();
        this.lblClearSaveAccount = new System.Windows.Forms.LinkLabel();
        this.lblHelp = new System.Windows.Forms.LinkLabel();
        this.progress = new System.Windows.Forms.ProgressBar();
        this.SuspendLayout();
        // 
        // lblAccount
        // 
        this.lblAccount.AutoSize = true;
        this.lblAccount.Location = new System.Drawing.Point(62, 20);
        this.lblAccount.Name = StringResources.LookupString(1782651837);
        this.lblAccount.Size = new System.Drawing.Size(152, 13);
        this.lblAccount.TabIndex = 0;
        this.lblAccount.Text = StringResources.LookupString(1782624300);
        // 
        // txtAccount
        // 
        this.txtAccount.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
        this.txtAccount.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.CustomSource;
        this.txtAccount.Location = new System.Drawing.Point(129, 43);
        this.txtAccount.MaxLength = 20;
        this.txtAccount.Name = StringResources.LookupString(1782644064);
        this.txtAccount.Size = new System.Drawing.Size(157, 20);
        this.txtAccount.TabIndex = 1;
        // 
        // txtPassword
        // 
        this.txtPassword.Location = new System.Drawing.Point(129, 69);
        this.txtPassword.Name = StringResources.LookupString(1782644094);
        this.txtPassword.Size = new System.Drawing.Size(157, 20);
        this.txtPassword.TabIndex = 2;
        this.txtPassword.UseSystemPasswordChar = true;
        // 
        // okButton
        // 
        this.okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.okButton.Location = new System.Drawing.Point(65, 100);
        this.okButton.Name = StringResources.LookupString(1782624258);
        this.okButton.Size = new System.Drawing.Size(99, 28);
        this.okButton.TabIndex = 3;
        this.okButton.Text = StringResources.LookupString(1782624371);
        this.okButton.UseVisualStyleBackColor = true;
        this.okButton.Click += new System.EventHandler(this.OkButtonClick);
        // 
        // cancelButton
        // 
        this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.cancelButton.Location = new System.Drawing.Point(196, 100);
        this.cancelButton.Name = StringResources.LookupString(1782691519);
        this.cancelButton.Size = new System.Drawing.Size(90, 28);
        this.cancelButton.TabIndex = 4;
        this.cancelButton.Text = StringResources.LookupString(1782691503);
        this.cancelButton.UseVisualStyleBackColor = true;
        this.cancelButton.Click += new System.EventHandler(this.CancelButtonClick);
        // 
        // lblID
        // 
        this.lblID.AutoSize = true;
        this.lblID.Location = new System.Drawing.Point(62, 50);
        this.lblID.Name = StringResources.LookupString(1782643890);
        this.lblID.Size = new System.Drawing.Size(44, 13);
        this.lblID.TabIndex = 0;
        this.lblID.Text = StringResources.LookupString(1782643874);
        // 
        // lblPassword
        // 
        this.lblPassword.AutoSize = true;
        this.lblPassword.Location = new System.Drawing.Point(62, 76);
        this.lblPassword.Name = StringResources.LookupString(1782644048);
        this.lblPassword.Size = new System.Drawing.Size(56, 13);
        this.lblPassword.TabIndex = 0;
        this.lblPassword.Text = StringResources.LookupString(1782644034);
        // 
        // lblCreateAccount
        // 
        this.lblCreateAccount.AutoSize = true;
        this.lblCreateAccount.Location = new System.Drawing.Point(37, 137);
        this.lblCreateAccount.Name = StringResources.LookupString(1782624366);
        this.lblCreateAccount.Size = new System.Drawing.Size(73, 13);
        this.lblCreateAccount.TabIndex = 5;
        this.lblCreateAccount.TabStop = true;
        this.lblCreateAccount.Text = StringResources.LookupString(1782624336);
        this.lblCreateAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.CreateAccountLinkClicked);
        // 
        // chkSaveAccount
        // 
        this.chkSaveAccount.AutoSize = true;
        this.chkSaveAccount.Location = new System.Drawing.Point(66, 163);
        this.chkSaveAccount.Name = StringResources.LookupString(1782624326);
        this.chkSaveAccount.Size = new System.Drawing.Size(99, 17);
        this.chkSaveAccount.TabIndex = 6;
        this.chkSaveAccount.Text = StringResources.LookupString(1782625196);
        this.chkSaveAccount.UseVisualStyleBackColor = true;
        this.chkSaveAccount.CheckedChanged += new System.EventHandler(this.SaveAccountCheckedChanged);
        // 
        // lblClearSaveAccount
        // 
        this.lblClearSaveAccount.AutoSize = true;
        this.lblClearSaveAccount.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.lblClearSaveAccount.Location = new System.Drawing.Point(164, 137);
        this.lblClearSaveAccount.Name = StringResources.LookupString(1782625168);
        this.lblClearSaveAccount.Size = new System.Drawing.Size(40, 13);
        this.lblClearSaveAccount.TabIndex = 5;
        this.lblClearSaveAccount.TabStop = true;
        this.lblClearSaveAccount.Text = StringResources.LookupString(1782625272);
        this.lblClearSaveAccount.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ChangePasswordLinkClicked);
        // 
        // lblHelp
        // 
        this.lblHelp.AutoSize = true;
        this.lblHelp.ImeMode = System.Windows.Forms.ImeMode.NoControl;
        this.lblHelp.Location = new System.Drawing.Point(269, 137);
        this.lblHelp.Name = StringResources.LookupString(1782625271);
        this.lblHelp.Size = new System.Drawing.Size(40, 13);
        this.lblHelp.TabIndex = 5;
        this.lblHelp.TabStop = true;
        this.lblHelp.Text = StringResources.LookupString(1782691503);
        this.lblHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LogoutLinkClicked);
        // 
        // progress
        // 
        this.progress.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.progress.ForeColor = System.Drawing.Color.Lime;
        this.progress.Location = new System.Drawing.Point(0, 188);
        this.progress.Name = StringResources.LookupString(1782691661);
        this.progress.Size = new System.Drawing.Size(356, 20);
        this.progress.TabIndex = 7;
        // 
        // frmPopupLogin
        // 
        this.AcceptButton = this.okButton;
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelButton;
        this.ClientSize = new System.Drawing.Size(356, 208);
        this.Controls.Add(this.progress);
        this.Controls.Add(this.chkSaveAccount);
        this.Controls.Add(this.lblHelp);
        this.Controls.Add(this.lblClearSaveAccount);
        this.Controls.Add(this.lblCreateAccount);
        this.Controls.Add(this.cancelButton);
        this.Controls.Add(this.okButton);
        this.Controls.Add(this.txtPassword);
        this.Controls.Add(this.txtAccount);
        this.Controls.Add(this.lblPassword);
        this.Controls.Add(this.lblID);
        this.Controls.Add(this.lblAccount);
        this.Name = StringResources.LookupString(1782625255);
        this.Text = StringResources.LookupString(1782625239);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
    #endregion

    internal bool IsAuthenticated()
    {
        return this.authenticated;
    }

    internal string GetUserName()
    {
        // Trimmed the same way as in OkButtonClick, so callers get the name that was actually
        // sent.
        return this.txtAccount.Text.Trim();
    }

    private void OkButtonClick(object sender, EventArgs e)
    {
        string userName = this.txtAccount.Text.Trim();
        string password = this.txtPassword.Text.Trim();
        // Blank fields after trimming do nothing: no thread or timer is started.
        if (userName.Length == 0 || password.Length == 0)
        {
            return;
        }

        this.loginThread = new Thread(new ThreadStart(this.AuthenticateWorker));
        // A background thread lets the process exit even while the web call is pending.
        this.loginThread.IsBackground = true;
        this.loginThread.Start();

        // A Windows Forms timer ticks on the UI thread, so ProgressTimerTick can touch the bar
        // directly; the worker's BeginInvoke callback stops it.
        this.progressTimer = new System.Windows.Forms.Timer();
        this.progressTimer.Tick += new EventHandler(this.ProgressTimerTick);
        this.progressTimer.Interval = 200;
        this.progressTimer.Start();
    }

    private void AuthenticateWorker()
    {
        string userName = null;
        string password = null;
        // Invoke blocks until the UI thread has read the boxes, since controls must be read on
        // their own thread.
        this.Invoke((MethodInvoker)delegate
        {
            userName = this.txtAccount.Text.Trim();
            password = this.txtPassword.Text.Trim();
        });

        OtherWS svc = new OtherWS();

        // One CookieContainer is kept in AppState so the session from a successful login carries
        // over to later service calls.
        if (AppState.cookieJar == null)
        {
            AppState.cookieJar = new CookieContainer();
        }
        svc.CookieContainer = AppState.cookieJar;

        DateTime dtStart = DateTime.Now;

        try
        {
            if (svc.AuthenticateUser(userName, password))
            {
                this.authenticated = true;
                AppState.cookieJar = svc.CookieContainer;
            }
            else
            {
                this.authenticated = false;
                MessageBox.Show(StringResources.LookupString(1782625216));
            }
        }
        catch (Exception ex)
        {
            this.authenticated = false;
            MessageBox.Show(ex.Message);
        }

        // Elapsed ticks divided by 10000 gives milliseconds; for example, 15,000,000 ticks is
        // logged as 1500.
        LogWriter.WriteLog(StringResources.LookupString(1782625049) + ((System.DateTime.Now.Ticks - dtStart.Ticks) / 10000).ToString() + StringResources.LookupString(1782625035));

        // BeginInvoke queues the finish on the UI thread without waiting, so the worker thread can
        // end.
        this.BeginInvoke((MethodInvoker)delegate
        {
            if (this.authenticated && this.chkSaveAccount.Checked)
            {
                // Written only when the pair differs from the one loaded at startup, such as a new
                // password for the same account.
                if (!this.savedAccount.Equals(userName) || !this.savedPassword.Equals(password))
                {
                    DatabaseAccess.WriteLog(userName, password);
                }
            }

            this.progressTimer.Stop();
            this.progressTimer.Dispose();
            // On failure the dialog stays open for another try; the worker has already shown the
            // message.
            if (this.authenticated)
            {
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.Close();
            }
        });
    }

    private void ProgressTimerTick(object sender, EventArgs e)
    {
        // Steps by 10 and wraps, so 90 becomes 0 and the bar cycles 0, 10, …, 90.
        this.progressValue = (this.progressValue + 10) % 100;
        this.progress.Value = this.progressValue;
    }

    private void CreateAccountLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        RegisterForm da = new RegisterForm();
        // A completed registration counts as authenticated without calling the service; any other
        // outcome closes this dialog as cancelled.
        if (da.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            if (da.IsRegistered() == true)
            {
                this.txtAccount.Text = da.GetUsername();
                this.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.mainForm.Text = da.GetUsername() + StringResources.LookupString(1782618190);
                this.authenticated = true;
                this.Close();
            }
            else
            {
                this.authenticated = false;
                this.CancelButtonClick(null, null);
            }
        }
        else
        {
            this.authenticated = false;
            this.CancelButtonClick(null, null);
        }
    }

    private void CancelButtonClick(object sender, EventArgs e)
    {
        this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.Close();
    }

    private void LogoutLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        // Whether AppState.isLoggedIn is cleared is up to MainForm.LogoutClick; the controls are
        // reopened only if it was.
        this.mainForm.LogoutClick(null, null);

        if (!AppState.isLoggedIn)
        {
            this.txtPassword.Enabled = true;
            this.txtAccount.Enabled = true;
            this.okButton.Enabled = true;
            this.lblCreateAccount.Enabled = true;
            this.lblClearSaveAccount.Enabled = false;
        }
    }

    private void ChangePasswordLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
        ChangePasswordForm dlg = new ChangePasswordForm();
        dlg.ShowDialog();
    }

    private void SaveAccountCheckedChanged(object sender, EventArgs e)
    {
        // Saved on each toggle, so the preference sticks even if the dialog is then cancelled.
        AppState.settings.RememberLogin = this.chkSaveAccount.Checked;
        AppState.settings.Save();
    }
}
