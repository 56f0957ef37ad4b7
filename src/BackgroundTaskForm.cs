/*
 * Shows a progress window while a BackgroundJob runs on its own thread, and closes itself when
 * that job ends. The constructor starts a 100 ms UI timer and then a worker thread that runs
 * job.Run. On each tick the timer animates the bar and polls job.GetState; on Done it sets
 * DialogResult to OK, on Error to Cancel, then stops the timer and closes. The Cancel button, or a
 * Yes answer to the long-running prompt, aborts the worker and closes with Cancel. StopTimer is
 * reached from several of these paths and does nothing after its first call.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

/// <summary>
/// Summary description for LoadBar.
/// </summary>
internal sealed class BackgroundTaskForm : Form
{
    /// <summary>
    /// Dependencies.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private ProgressBar progressBar1;
    private System.Windows.Forms.Timer t;
    private Button cancelBtn;
    /// <summary>
    /// Bar position; the modulo in timer_Tick keeps it in 0..99 before it is shown.
    /// </summary>
    private int i = 0;
    /// <summary>
    /// Ticks since the form opened or since the user last chose to keep waiting; timer_Tick
    /// compares it against 1200.
    /// </summary>
    private int elapsedTicks = 0;
    private Thread worker;
    private BackgroundJob job;
    private Label label1;
    /// <summary>
    /// How many long-running prompts have been shown; it only decides which prompt branch builds
    /// the text.
    /// </summary>
    private int counter;

    /// <summary>
    /// Class construtor.
    /// </summary>
    internal BackgroundTaskForm(BackgroundJob job, string title, string message)
    {
        InitializeComponent(); // For Windows Form Designer
        // Window title setup
        this.Text = title;
        label1.Text = message;
        // Load bar progress bar setup
        t = new System.Windows.Forms.Timer();
        t.Interval = 100;
        t.Tick += new EventHandler(timer_Tick);
        // Handles closes that do not go through timer_Tick or the Cancel button, so the timer
        // stops on any close.
        this.FormClosed += delegate { StopTimer(); };
        t.Start();
        // Load bar function start
        this.job = job;
        // job.Run becomes the thread body, so a null job throws here after the timer has already
        // started.
        worker = new Thread(new ThreadStart(this.job.Run));
        worker.Name = "ConvertLoadBarMethod";
        worker.Start();
    }

    /// <summary>
    /// Releases all the Resources used by the ControlPanel.
    /// </summary>
    /// <param name="disposing"></param>
    protected override void Dispose(bool disposing)
    {
        if (disposing == true && this.components != null)
        {
            this.components.Dispose();
        }
        if (disposing == true)
        {
            StopTimer();
        }
        // The worker is aborted whether or not disposing is true, and only when its state is
        // exactly Running; any exception from Abort is ignored.
        if (worker != null && worker.IsAlive == true &&
            worker.ThreadState == ThreadState.Running)
        {
            try
            {
                worker.Abort();
            }
            catch (Exception)
            {
            }
            worker = null;
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// This code is required for Designer support.
    /// </summary>
    private void InitializeComponent()
    {
        this.progressBar1 = new System.Windows.Forms.ProgressBar();
        this.cancelBtn = new System.Windows.Forms.Button();
        this.label1 = new System.Windows.Forms.Label();
        this.SuspendLayout();
        // 
        // progressBar1
        // 
        this.progressBar1.Dock = System.Windows.Forms.DockStyle.Bottom;
        this.progressBar1.ForeColor = System.Drawing.Color.Lime;
        this.progressBar1.Location = new System.Drawing.Point(0, 62);
        this.progressBar1.MarqueeAnimationSpeed = 200;
        this.progressBar1.Name = "progressBar1";
        this.progressBar1.Size = new System.Drawing.Size(315, 25);
        this.progressBar1.TabIndex = 0;
        this.progressBar1.UseWaitCursor = true;
        this.progressBar1.Value = 100;
        // 
        // cancelBtn
        // 
        this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancelBtn.Location = new System.Drawing.Point(253, 20);
        this.cancelBtn.Name = "cancelBtn";
        this.cancelBtn.Size = new System.Drawing.Size(50, 26);
        this.cancelBtn.TabIndex = 1;
        this.cancelBtn.Text = "Cancel";
        this.cancelBtn.UseVisualStyleBackColor = true;
        this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
        // 
        // label1
        // 
        this.label1.Location = new System.Drawing.Point(8, 10);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(234, 41);
        this.label1.TabIndex = 2;
        this.label1.Text = "label1";
        // 
        // LoadBar
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.CancelButton = this.cancelBtn;
        this.ClientSize = new System.Drawing.Size(315, 87);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.cancelBtn);
        this.Controls.Add(this.progressBar1);
        this.Name = "LoadBar";
        this.Text = "Loadbar";
        this.ResumeLayout(false);
    }

    /// <summary>
    /// Timer tick call back handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void timer_Tick(object sender, System.EventArgs e)
    {
        // With i at 99 this yields 100, and the modulo wraps it to 0, so the value handed to the
        // bar stays within 0..99.
        i += 1;
        i %= 100;
        progressBar1.Value = i;
        // check job status
        if (job.GetState() == TaskState.Done || job.GetState() == TaskState.Error)
        {
            // close loadbar
            if (job.GetState() == TaskState.Done)
            {
                this.DialogResult = DialogResult.OK;
                System.Media.SystemSounds.Exclamation.Play();
            }
            else // error
            {
                System.Media.SystemSounds.Question.Play();
                this.DialogResult = DialogResult.Cancel;
            }
            // A worker that is not in the Running state, for example one blocked in a wait, is not
            // aborted; only the reference is dropped.
            if (worker != null && worker.ThreadState == ThreadState.Running)
            {
                worker.Abort();
            }
            worker = null;
            // The timer is stopped before Close, so no further tick polls the job while or after
            // the form closes.
            StopTimer();
            Close();
            return;
        }
        // This is a second step of i, so the bar moves forward by two on every tick where the job
        // has not finished.
        i++;
        elapsedTicks++;
        if (elapsedTicks > 1200)  // 120 seconds at 100 ms per tick = 2 minutes
        {
            string prompt;
            if (counter == 0)
            {
                prompt = "Conversion is taking a long time to process.  Should we cancel the operation and show an error?\nNo indicates continue waiting.";
            }
            else 
            {
                // take this prompt every two minutes from now out
                prompt = "Conversion is taking a long time to process.  Should we cancel the operation and show an error?\nNo indicates continue waiting.";
            }
            counter++;
            // The Yes answer cancels the conversion here, as the prompt text
            // reads.
            if (MessageBox.Show(prompt, StringResources.LookupString(1782690231), MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                try
                {
                    if (worker.ThreadState == ThreadState.Running)
                    {
                        worker.Abort();
                    }
                    worker = null;
                }
                catch (Exception)
                {
                }
                StopTimer();
                Close();
                DialogResult = DialogResult.Cancel;
                return; // get out of here
            }
            // Answering No resets the count, so the next prompt comes after another 1201 ticks.
            elapsedTicks = 0; // give it two more minutes
        }
    }

    internal void HideCancelButton()
    {
        this.cancelBtn.Visible = false; // don't allow cancel since no way to stop it
    }

    /// <summary>
    /// Disables and disposes the timer once and sets the field to null; later calls find null and
    /// do nothing.
    /// </summary>
    internal void StopTimer()
    {
        if (t != null)
        {
            t.Enabled = false;
            t.Dispose();
            t = null;
        }
    }

    /// <summary>
    /// Cancel button call back handler.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cancelBtn_Click(object sender, EventArgs e)
    {
        try
        {
            // Only a Running worker is aborted, as in timer_Tick; if worker is already null, the
            // exception lands in the empty catch and the form still closes.
            if (worker.ThreadState == ThreadState.Running)
            {
                worker.Abort();
            }
            worker = null;
        }
        catch (Exception)
        {
        }
        StopTimer();
        Close();
        DialogResult = DialogResult.Cancel;
    }
}
