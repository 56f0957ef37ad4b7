/*
 * Shows one multiple-choice question with up to five options lettered A to E, and runs a countdown
 * that submits the choice when time runs out. ShowQuestion or SetQuestion stores the question and
 * calls UpdateView, which fills the option controls, uses check boxes or radio buttons, and loads
 * the time from the question's Score. StartCountdown then starts the 200 ms timer. Submit, from
 * the button or the timer, records the checked option indexes on the question, stops the timer and
 * asks the parent player for the next item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Media;
using System.Resources;
using System.Text;
using System.Windows.Forms;

internal sealed class QuizPanel : UserControl {
	internal QuizPanel() {
		this.InitializeComponent();
		// Each tick subtracts 0.2 seconds from remainingTime, so a Score of 10 lasts 50 ticks;
		// this Windows Forms timer raises Tick on the UI thread.
		this.timer.Interval = 200;
		this.timer.Tick += this.OnTimerTick;
	}

	protected override void Dispose(bool disposing) {
		if (disposing && this.components != null) {
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent() {
		ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(QuizPanel));
		this.label1 = new Label();
		this.label2 = new Label();
		this.label3 = new Label();
		this.label4 = new Label();
		this.radioButton1 = new RadioButton();
		this.radioButton2 = new RadioButton();
		this.radioButton3 = new RadioButton();
		this.radioButton4 = new RadioButton();
		this.questionLabel = new Label();
		this.label5 = new Label();
		this.timeLabel = new Label();
		this.submitButton = new Button();
		this.radioButton5 = new RadioButton();
		this.label6 = new Label();
		this.checkBox1 = new CheckBox();
		this.checkBox2 = new CheckBox();
		this.checkBox3 = new CheckBox();
		this.checkBox4 = new CheckBox();
		this.checkBox5 = new CheckBox();
		this.selectionCaptionLabel = new Label();
		this.correctCaptionLabel = new Label();
		this.selectionLabel = new Label();
		this.correctLabel = new Label();
		this.label7 = new Label();
		this.extraTimeButton = new Button();
		this.SuspendLayout();
		componentResourceManager.ApplyResources(this.label1, StringResources.LookupString(1782669693));
		this.label1.Name = StringResources.LookupString(1782669693);
		componentResourceManager.ApplyResources(this.label2, StringResources.LookupString(1782669672));
		this.label2.Name = StringResources.LookupString(1782669672);
		componentResourceManager.ApplyResources(this.label3, StringResources.LookupString(1782669671));
		this.label3.Name = StringResources.LookupString(1782669671);
		componentResourceManager.ApplyResources(this.label4, StringResources.LookupString(1782669650));
		this.label4.Name = StringResources.LookupString(1782669650);
		componentResourceManager.ApplyResources(this.radioButton1, StringResources.LookupString(1782669633));
		this.radioButton1.Name = StringResources.LookupString(1782669633);
		this.radioButton1.TabStop = true;
		this.radioButton1.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.radioButton2, StringResources.LookupString(1782669499));
		this.radioButton2.Name = StringResources.LookupString(1782669499);
		this.radioButton2.TabStop = true;
		this.radioButton2.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.radioButton3, StringResources.LookupString(1782669493));
		this.radioButton3.Name = StringResources.LookupString(1782669493);
		this.radioButton3.TabStop = true;
		this.radioButton3.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.radioButton4, StringResources.LookupString(1782669487));
		this.radioButton4.Name = StringResources.LookupString(1782669487);
		this.radioButton4.TabStop = true;
		this.radioButton4.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.questionLabel, StringResources.LookupString(1782669465));
		this.questionLabel.Name = StringResources.LookupString(1782669465);
		componentResourceManager.ApplyResources(this.label5, StringResources.LookupString(1782669455));
		this.label5.Name = StringResources.LookupString(1782669455);
		componentResourceManager.ApplyResources(this.timeLabel, StringResources.LookupString(1782669565));
		this.timeLabel.Name = StringResources.LookupString(1782669565);
		componentResourceManager.ApplyResources(this.submitButton, StringResources.LookupString(1782669551));
		this.submitButton.Name = StringResources.LookupString(1782669551);
		this.submitButton.UseVisualStyleBackColor = true;
		this.submitButton.Click += this.OnSubmitClick;
		componentResourceManager.ApplyResources(this.radioButton5, StringResources.LookupString(1782669535));
		this.radioButton5.Name = StringResources.LookupString(1782669535);
		this.radioButton5.TabStop = true;
		this.radioButton5.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.label6, StringResources.LookupString(1782669513));
		this.label6.Name = StringResources.LookupString(1782669513);
		componentResourceManager.ApplyResources(this.checkBox1, StringResources.LookupString(1782669508));
		this.checkBox1.Name = StringResources.LookupString(1782669508);
		this.checkBox1.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.checkBox2, StringResources.LookupString(1782669361));
		this.checkBox2.Name = StringResources.LookupString(1782669361);
		this.checkBox2.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.checkBox3, StringResources.LookupString(1782669354));
		this.checkBox3.Name = StringResources.LookupString(1782669354);
		this.checkBox3.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.checkBox4, StringResources.LookupString(1782669351));
		this.checkBox4.Name = StringResources.LookupString(1782669351);
		this.checkBox4.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.checkBox5, StringResources.LookupString(1782669328));
		this.checkBox5.Name = StringResources.LookupString(1782669328);
		this.checkBox5.UseVisualStyleBackColor = true;
		componentResourceManager.ApplyResources(this.selectionCaptionLabel, StringResources.LookupString(1782669325));
		this.selectionCaptionLabel.Name = StringResources.LookupString(1782669325);
		componentResourceManager.ApplyResources(this.correctCaptionLabel, StringResources.LookupString(1782669437));
		this.correctCaptionLabel.Name = StringResources.LookupString(1782669437);
		componentResourceManager.ApplyResources(this.selectionLabel, StringResources.LookupString(1782669409));
		this.selectionLabel.Name = StringResources.LookupString(1782669409);
		componentResourceManager.ApplyResources(this.correctLabel, StringResources.LookupString(1782669397));
		this.correctLabel.Name = StringResources.LookupString(1782669397);
		componentResourceManager.ApplyResources(this.label7, StringResources.LookupString(1782670269));
		this.label7.Name = StringResources.LookupString(1782670269);
		componentResourceManager.ApplyResources(this.extraTimeButton, StringResources.LookupString(1782670255));
		this.extraTimeButton.Name = StringResources.LookupString(1782670255);
		this.extraTimeButton.UseVisualStyleBackColor = true;
		this.extraTimeButton.Click += this.OnExtraTimeClick;
		componentResourceManager.ApplyResources(this, StringResources.LookupString(1782690873));
		this.AutoScaleMode = AutoScaleMode.Font;
		this.BorderStyle = BorderStyle.FixedSingle;
		this.Controls.Add(this.extraTimeButton);
		this.Controls.Add(this.label7);
		this.Controls.Add(this.correctLabel);
		this.Controls.Add(this.correctCaptionLabel);
		this.Controls.Add(this.selectionLabel);
		this.Controls.Add(this.selectionCaptionLabel);
		this.Controls.Add(this.checkBox5);
		this.Controls.Add(this.checkBox4);
		this.Controls.Add(this.checkBox3);
		this.Controls.Add(this.checkBox2);
		this.Controls.Add(this.checkBox1);
		this.Controls.Add(this.radioButton5);
		this.Controls.Add(this.label6);
		this.Controls.Add(this.submitButton);
		this.Controls.Add(this.timeLabel);
		this.Controls.Add(this.label5);
		this.Controls.Add(this.questionLabel);
		this.Controls.Add(this.radioButton4);
		this.Controls.Add(this.radioButton3);
		this.Controls.Add(this.radioButton2);
		this.Controls.Add(this.radioButton1);
		this.Controls.Add(this.label4);
		this.Controls.Add(this.label3);
		this.Controls.Add(this.label2);
		this.Controls.Add(this.label1);
		this.Name = StringResources.LookupString(1782670225);
		this.ResumeLayout(false);
		this.PerformLayout();
	}

	internal void ShowQuestion(OptionsQuestion question, bool showText, bool showSelection, bool showCorrect) {
		// The panel must sit directly inside an AudioTextPlayer or this cast throws; Submit calls
		// through this reference, so ShowQuestion has to run before any submit.
		this.player = (AudioTextPlayer)this.Parent;
		SystemSounds.Asterisk.Play();
		this.question = question;
		this.showText = showText;
		this.showSelection = showSelection;
		this.showCorrect = showCorrect;
		// UpdateView disables the timer and reloads the remaining time, so StartCountdown must be
		// called afterwards.
		this.UpdateView();
	}

	internal void ResetView() {
		this.question = null;
		this.questionLabel.Text = string.Empty;
		// Option controls are found by name as a looked-up prefix plus a letter, 65 + i giving 'A'
		// to 'E'. Only the option labels are blanked here; check boxes and radio buttons keep
		// their state until the next UpdateView.
		for (int i = 0; i < 5; i++) {
			char c = (char)(65 + i);
			Label label = (Label)this.Controls[StringResources.LookupString(1782670323) + c];
			label.Text = string.Empty;
		}
		if (this.timer != null) {
			this.timer.Stop();
		}
	}

	internal void StartCountdown() {
		// Needs a question to be set, since its index is logged.
		LogWriter.WriteLog(StringResources.LookupString(1782670319) + this.question.GetIndex());
		this.timer.Start();
	}

	private void OnTimerTick(object sender, EventArgs e) {
		if (this.question == null) {
			Logger.ShowMessage(StringResources.LookupString(1782670278), StringResources.LookupString(1782670108));
			this.timer.Stop();
			return;
		}
		// For example 3.0 becomes 2.8.
		this.remainingTime -= this.timer.Interval / 1000d;
		if (this.remainingTime >= 0.0) {
			this.timeLabel.Text = this.remainingTime.ToString(StringResources.LookupString(1782700551)) + StringResources.LookupString(1782670189);
		}
		// Repeated subtraction of 0.2 need not land exactly on zero. A negative value skips the
		// label update but still submits, and Submit disables the timer, so it submits once.
		if (this.remainingTime <= 0.0) {
			this.Submit();
		}
	}

	/// <summary>
	/// Unlike ShowQuestion, plays no sound and keeps the current display flags and player.
	/// </summary>
	internal void SetQuestion(OptionsQuestion question) {
		this.question = question;
		this.UpdateView();
	}

	/// <summary>
	/// These setters do not redraw; the flags take effect on the next UpdateView.
	/// </summary>
	internal void SetShowText(bool value) {
		this.showText = value;
	}

	internal void SetShowSelection(bool value) {
		this.showSelection = value;
	}

	internal void SetShowCorrect(bool value) {
		this.showCorrect = value;
	}

	/// <summary>
	/// Logs only when the timer is running. remainingTime is kept, so StartCountdown resumes from
	/// where it stopped.
	/// </summary>
	internal void PauseCountdown() {
		if (this.timer != null) {
			if (this.timer.Enabled) {
				LogWriter.WriteLog(StringResources.LookupString(1782670169) + this.question.GetIndex());
				this.timer.Enabled = false;
			}
		}
	}

	private void UpdateView() {
		this.timer.Enabled = false;
		this.correctLabel.Text = string.Empty;
		this.selectionLabel.Text = string.Empty;
		if (this.showText) {
			StringBuilder stringBuilder = new StringBuilder(100);
			stringBuilder.Append(this.question.PendingIndex);
			if (this.question.HasScore) {
				stringBuilder.Append(StringResources.LookupString(1782670002)).Append(this.question.MaxSelections);
			}
			// The branches differ only here: with showText on, the prompt is appended only if the
			// question's own ShowText is also true.
			if (this.question.ShowText && this.question.Prompt != null && this.question.Prompt.Length > 0) {
				stringBuilder.Append(this.question.Prompt);
			}
			this.questionLabel.Text = stringBuilder.ToString();
		} else {
			StringBuilder stringBuilder = new StringBuilder(100);
			stringBuilder.Append(this.question.PendingIndex);
			if (this.question.HasScore) {
				stringBuilder.Append(StringResources.LookupString(1782670002)).Append(this.question.MaxSelections);
			}
			if (this.question.Prompt != null && this.question.Prompt.Length > 0) {
				stringBuilder.Append(this.question.Prompt);
			}
			this.questionLabel.Text = stringBuilder.ToString();
		}
		// Expects at most five options, since controls exist only for letters A to E.
		for (int i = 0; i < this.question.Options.Count; i++) {
			char c = (char)(65 + i);
			Label label = (Label)this.Controls[StringResources.LookupString(1782670323) + c];
			label.Text = c + StringResources.LookupString(1782669977) + this.question.Options[i];
			label.Visible = true;
			CheckBox checkBox = (CheckBox)this.Controls[StringResources.LookupString(1782669968) + c];
			RadioButton radioButton = (RadioButton)this.Controls[StringResources.LookupString(1782669962) + c];
			// More than one selected answer switches to check boxes with only A checked; otherwise
			// radio buttons are used with A checked, and its siblings in this container clear
			// themselves.
			if (this.question.SelectedAnswers.Count > 1) {
				checkBox.Visible = true;
				radioButton.Visible = false;
				checkBox.Checked = i == 0;
			} else {
				checkBox.Visible = false;
				radioButton.Visible = true;
				if (i == 0) {
					radioButton.Checked = true;
				}
			}
		}
		// Hides controls for unused letters; three options hide D and E.
		if (this.question.Options.Count < 5) {
			for (int j = this.question.Options.Count; j < 5; j++) {
				char c2 = (char)(65 + j);
				Label label2 = (Label)this.Controls[StringResources.LookupString(1782670323) + c2];
				label2.Visible = false;
				CheckBox checkBox2 = (CheckBox)this.Controls[StringResources.LookupString(1782669968) + c2];
				RadioButton radioButton2 = (RadioButton)this.Controls[StringResources.LookupString(1782669962) + c2];
				checkBox2.Visible = false;
				radioButton2.Visible = false;
			}
		}
		if (this.showSelection && !this.showText) {
			this.selectionCaptionLabel.Visible = true;
			this.selectionLabel.Visible = true;
			for (int k = 0; k < this.question.SelectedAnswers.Count; k++) {
				// Both result labels were emptied at the top, so this builds a fresh list; index 2
				// appends 'C'.
				this.selectionLabel.Text += (char)(65 + this.question.SelectedAnswers[k]) + StringResources.LookupString(1782698645);
			}
		} else {
			this.selectionCaptionLabel.Visible = false;
			this.selectionLabel.Visible = false;
		}
		if (this.showCorrect && this.question.CorrectAnswers != null && !this.showText) {
			this.correctCaptionLabel.Visible = true;
			this.correctLabel.Visible = true;
			for (int l = 0; l < this.question.CorrectAnswers.Count; l++) {
				this.correctLabel.Text += (char)(65 + this.question.CorrectAnswers[l]) + StringResources.LookupString(1782698645);
			}
		} else {
			this.correctCaptionLabel.Visible = false;
			this.correctLabel.Visible = false;
		}
		bool showTextFlag = this.showText;
		// The extra-time button shows only when showText is off and the question has no score.
		if (showTextFlag) {
			this.extraTimeButton.Visible = false;
		} else {
			bool hasScore = this.question.HasScore;
			if (hasScore) {
				this.extraTimeButton.Visible = false;
			} else {
				this.extraTimeButton.Visible = true;
			}
		}
		// Score is the starting number of seconds and overwrites an earlier SetRemainingTime, so
		// that call must come after this one.
		this.remainingTime = this.question.Score;
	}

	internal void SetRemainingTime(double seconds) {
		this.remainingTime = seconds;
		// Updates the label at once instead of waiting for the next tick.
		this.timeLabel.Text = this.remainingTime.ToString(StringResources.LookupString(1782700551)) + StringResources.LookupString(1782670189);
	}

	private void OnSubmitClick(object sender, EventArgs e) {
		this.Submit();
	}

	internal void Submit() {
		// Replaces or clears the list, then adds the index of each checked control. The check-box
		// or radio-button choice uses the same SelectedAnswers.Count test as UpdateView, so it
		// reads the kind of control that was shown.
		if (this.question.CorrectAnswers == null) {
			this.question.CorrectAnswers = new List<int>();
		} else {
			this.question.CorrectAnswers.Clear();
		}
		if (this.question.SelectedAnswers == null) {
			Logger.ShowMessage(StringResources.LookupString(1782669957), string.Empty);
		}
		for (int i = 0; i < this.question.Options.Count; i++) {
			char c = (char)(65 + i);
			CheckBox checkBox = (CheckBox)this.Controls[StringResources.LookupString(1782669968) + c];
			RadioButton radioButton = (RadioButton)this.Controls[StringResources.LookupString(1782669962) + c];
			if (this.question.SelectedAnswers.Count > 1) {
				if (checkBox.Checked) {
					this.question.CorrectAnswers.Add(i);
				}
			} else {
				bool @checked = radioButton.Checked;
				if (@checked) {
					this.question.CorrectAnswers.Add(i);
				}
			}
		}
		if (this.timer != null) {
			this.timer.Enabled = false;
		}
		this.player.PlayNext();
	}

	private void OnExtraTimeClick(object sender, EventArgs e) {
		// Adds 3 seconds; the label shows it on the next tick.
		this.remainingTime += 3.0;
	}

	internal void LocalizeText() {
		ResourceManager resourceManager = new ResourceManager(typeof(QuizPanel));
		string text;
		foreach (Control control in this.Controls) {
			if (control is Label || control is Button) {
				// Only Labels and Buttons are updated, keyed by control name plus a suffix;
				// missing or empty entries keep the current text.
				text = resourceManager.GetString(control.Name + StringResources.LookupString(1782699300));
				if (text != null && text.Length > 0) {
					control.Text = text;
				}
			}
		}
	}

	private IContainer components;
	private Label label1;
	private Label label2;
	private Label label3;
	private Label label4;
	private RadioButton radioButton1;
	private RadioButton radioButton2;
	private RadioButton radioButton3;
	private RadioButton radioButton4;
	private Label questionLabel;
	private Label label5;
	private Label timeLabel;
	private Button submitButton;
	private RadioButton radioButton5;
	private Label label6;
	private CheckBox checkBox1;
	private CheckBox checkBox2;
	private CheckBox checkBox3;
	private CheckBox checkBox4;
	private CheckBox checkBox5;
	private Label selectionCaptionLabel;
	private Label correctCaptionLabel;
	private Label selectionLabel;
	private Label correctLabel;
	private Label label7;
	private Button extraTimeButton;
	private OptionsQuestion question;
	private bool showText = true;
	private bool showSelection = true;
	private bool showCorrect;
	private Timer timer = new Timer();
	private AudioTextPlayer player;
	private double remainingTime;
}
