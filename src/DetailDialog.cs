/*
 * A dialog for editing timed markers stored in a DetailBox's XML. The editor shows each XML entry
 * as its text followed by an inline marker token holding a time in milliseconds. button5 inserts
 * such a token at the caret from the waveform cursor, and button2 converts the text back to XML
 * and stores it in the box. button4 builds a Cue list from the same conversion, shows the joined
 * text and plays the signal's audio. SpeakingListener and FindTextOffset then move the caret to
 * match playback. speechAgent is null until button4 runs and is released on closing.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;

	internal sealed class DetailDialog : System.Windows.Forms.Form
	{
		#region Constructor / Destructor
		/// <summary>
		/// With no document the editor starts empty. The view's signal is shared with textBris1, so
		/// the dialog displays and plays the same signal.
		/// </summary>
		internal DetailDialog(DetailBox template, ZoomableView view)
		{
			InitializeComponent();

            if (template.GetDocument() == null)
            {
                richTextBox1.Text = String.Empty;
            }
            else
            {
				richTextBox1.Text = DetailDialog.ConvertFromXml(template.GetDocument().OuterXml);
			}

			textBris1.GetWaveformView().SetSignal(view.GetWaveformView().GetSignal());

			this.template = template;
        }

		/// <summary>
		/// Layout, and the wiring of every button handler and of the Closing handler.
		/// </summary>
		private void InitializeComponent()
		{
            button3 = new Button();
            button2 = new Button();
			richTextBox1 = new System.Windows.Forms.RichTextBox();
			button1 = new System.Windows.Forms.Button();
			button4 = new System.Windows.Forms.Button();
			button5 = new Button();
			groupBox2 = new GroupBox();
			richTextBox3 = new RichTextBox();
			button6 = new Button();
			button8 = new Button();
			groupBox1 = new GroupBox();
			textBris1 = new ZoomableView();
			groupBox2.SuspendLayout();
			groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// button3
			// 
			button3.Location = new System.Drawing.Point(480, 240);
			button3.Name = StringResources.LookupString(1782691519);
			button3.Size = new System.Drawing.Size(96, 24);
			button3.TabIndex = 8;
			button3.Text = StringResources.LookupString(1782691503);
			button3.Click += new System.EventHandler(this.button3_Click);
			// 
			// button2
			// 
			button2.Location = new System.Drawing.Point(480, 200);
			button2.Name = StringResources.LookupString(1782689231);
			button2.Size = new System.Drawing.Size(96, 24);
			button2.TabIndex = 6;
			button2.Text = StringResources.LookupString(1782689085);
			button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// richTextBox1
			// 
			richTextBox1.Location = new System.Drawing.Point(16, 248);
			richTextBox1.Name = StringResources.LookupString(1782656965);
			richTextBox1.ScrollBars = RichTextBoxScrollBars.Vertical;
			richTextBox1.Size = new System.Drawing.Size(456, 120);
			richTextBox1.TabIndex = 9;
			richTextBox1.Text = String.Empty;
			// 
			// button1
			// 
			button1.Location = new System.Drawing.Point(480, 104);
			button1.Name = StringResources.LookupString(1782656811);
			button1.Size = new System.Drawing.Size(96, 32);
			button1.TabIndex = 5;
			button1.Text = StringResources.LookupString(1782656795);
			button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// button4
			// 
			button4.Location = new System.Drawing.Point(480, 24);
			button4.Name = StringResources.LookupString(1782687160);
			button4.Size = new System.Drawing.Size(96, 40);
			button4.TabIndex = 10;
			button4.Text = StringResources.LookupString(1782656768);
			button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// button5
			// 
			button5.Location = new System.Drawing.Point(480, 152);
			button5.Name = StringResources.LookupString(1782656864);
			button5.Size = new System.Drawing.Size(96, 32);
			button5.TabIndex = 11;
			button5.Text = StringResources.LookupString(1782656844);
			button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// groupBox2
			// 
			groupBox2.Controls.Add(button4);
			groupBox2.Controls.Add(richTextBox3);
			groupBox2.Controls.Add(button6);
			groupBox2.Controls.Add(button8);
			groupBox2.Location = new System.Drawing.Point(16, 424);
			groupBox2.Name = StringResources.LookupString(1782699870);
			groupBox2.Size = new System.Drawing.Size(592, 152);
			groupBox2.TabIndex = 13;
			groupBox2.TabStop = false;
			groupBox2.Text = StringResources.LookupString(1782656685);
			// 
			// richTextBox3
			// 
			richTextBox3.Location = new System.Drawing.Point(16, 24);
			richTextBox3.Name = StringResources.LookupString(1782656662);
			richTextBox3.ScrollBars = RichTextBoxScrollBars.Vertical;
			richTextBox3.Size = new System.Drawing.Size(456, 120);
			richTextBox3.TabIndex = 9;
			richTextBox3.Text = String.Empty;
			// 
			// button6
			// 
			button6.Location = new System.Drawing.Point(480, 72);
			button6.Name = StringResources.LookupString(1782656763);
			button6.Size = new System.Drawing.Size(96, 24);
			button6.TabIndex = 6;
			button6.Text = StringResources.LookupString(1782699327);
			button6.Click += new System.EventHandler(this.button6_Click);
			// 
			// button8
			// 
			button8.Location = new System.Drawing.Point(480, 104);
			button8.Name = StringResources.LookupString(1782656749);
			button8.Size = new System.Drawing.Size(96, 32);
			button8.TabIndex = 4;
			button8.Text = StringResources.LookupString(1782656734);
			button8.Click += new System.EventHandler(this.button8_Click);
            // 
            // textBris1
            // 
            textBris1.BackColor = System.Drawing.SystemColors.GrayText;
            textBris1.Location = new System.Drawing.Point(24, 24);
            textBris1.Name = StringResources.LookupString(1782656541);
            textBris1.Size = new System.Drawing.Size(432, 208);
            textBris1.TabIndex = 12;
			//
			// groupBox1
			//
			groupBox1.Controls.Add(textBris1);
			groupBox1.Controls.Add(richTextBox1);
			groupBox1.Controls.Add(button3);
			groupBox1.Controls.Add(button2);
			groupBox1.Controls.Add(button5);
			groupBox1.Controls.Add(button1);
			groupBox1.Location = new System.Drawing.Point(16, 16);
			groupBox1.Name = StringResources.LookupString(1782656707);
			groupBox1.Size = new System.Drawing.Size(592, 392);
			groupBox1.TabIndex = 14;
			groupBox1.TabStop = false;
			groupBox1.Text = StringResources.LookupString(1782656563);
			// 
			// DetailDialog
			// 
			AutoScaleBaseSize = new Size(5, 13);
			ClientSize = new Size(624, 598);
			this.Controls.Add(groupBox1);
			this.Controls.Add(groupBox2);
			Name = StringResources.LookupString(1782656527);
			Text = StringResources.LookupString(1782656627);
			Closing += new CancelEventHandler(this.DetailDialog_Closing);
			groupBox2.ResumeLayout(false);
			groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Event Listener functions
		/// <summary>
		/// Runs however the dialog closes, so a preview started by button4 is released even on
		/// cancel or the title-bar close.
		/// </summary>
		private void DetailDialog_Closing(object sender, CancelEventArgs e)
		{
			if (speechAgent != null)
			{
				speechAgent.ReleaseAll();
			}
		}

        /// <summary>
        /// Passes the waveform's file name through ConvertFromXml and shows the result in the
        /// editor. An XML parse error is not caught here.
        /// </summary>
        private void button1_Click(object sender, EventArgs e) //save
        {
			String text = DetailDialog.ConvertFromXml(textBris1.GetWaveformView().GetFileName());
            if (text == null)
            {
                MessageBox.Show(StringResources.LookupString(1782656597));
				return;
            }
            richTextBox1.Text = text;
        }

        /// <summary>
        /// An empty result means the text lacks the required ending or has an unclosed marker; the
        /// dialog stays open so the user can correct it.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
			String text = DetailDialog.ConvertToXml(richTextBox1.Text);
			if (text.Length == 0)
			{
				MessageBox.Show(StringResources.LookupString(1782655393));
				return;
			}

			// Wraps the elements in one root so they load as a single document. The resolver is
			// null, so no external resources are fetched.
			text = StringResources.LookupString(1782655440) + text + StringResources.LookupString(1782655430);
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.LoadXml(text);
				template.SetDocument(doc);
			}
			catch(Exception e2)
			{
				Logger.LogError(StringResources.LookupString(1782701141), e2);
				MessageBox.Show(e2.Message);
                return;
			}

			// The listener is removed and the player dropped before closing, so no position
			// callbacks reach richTextBox3 afterwards.
			if (speechAgent != null)
			{
				speechAgent.ReleaseAll();
				speechAgent.UnsubscribeStateChanged(new PositionCallback(SpeakingListener));
				speechAgent = null;
			}

			this.Close();
        }

        private void button3_Click(object sender, EventArgs e) //cancel
        {
            this.Close();
        }
		#endregion

        #region Private Functions
        /// <summary>
        /// The inverse of ConvertToXml. The input is wrapped in a root unless it already starts
        /// with the expected prefix. Each marker element becomes its inner text followed by the
        /// open token, its first attribute and the close token; for example, text "hello" with
        /// attribute 1500 becomes "hello", then the open token, "1500" and the close token. Empty
        /// input gives an empty string, and an element with no attributes throws.
        /// </summary>
        private static String ConvertFromXml(String txt)
        {
			ArrayList lines = new ArrayList();
			ArrayList offsets = new ArrayList();

            if (txt.Length > 0)
            {
                String doc;
				if (txt.StartsWith(StringResources.LookupString(1782655279)))
				{
					doc = txt;
				}
				else
				{
					doc = StringResources.LookupString(1782655440) + txt + StringResources.LookupString(1782655430);
				}

				XmlTextReader parser = new XmlTextReader(new System.IO.StringReader(doc));
				parser.XmlResolver = null;
				XmlDocument document = new XmlDocument();
				document.Load(parser);

				System.Console.WriteLine(document.OuterXml);

				XmlNodeList nodes = document.GetElementsByTagName(StringResources.LookupString(1782655250));
				foreach (XmlNode n in nodes)
				{
					lines.Add(n.Attributes[0].Value);
					offsets.Add(n.InnerText);
				}

				System.Text.StringBuilder buf = new System.Text.StringBuilder();
				for (int i = 0; i < lines.Count; i++)
				{
					buf.Append((String)offsets[i]).Append(StringResources.LookupString(1782655245));
					buf.Append((String)lines[i]).Append(StringResources.LookupString(1782655355));
				}

				return buf.ToString();
			}

			return String.Empty;
        }

        /// <summary>
        /// Splits the editor text into segments: the text before each open token is type 0, and the
        /// value up to the close token is type 1. Empty input, text missing the required ending, or
        /// an unclosed marker gives an empty string, which callers treat as failure.
        /// </summary>
        private static String ConvertToXml(String txt)
        {
            ArrayList segments = new ArrayList(5);

            if (txt.Length > 0)
            {
                int startPos = 0, endPos = 0, idx;
                if (txt.EndsWith(StringResources.LookupString(1782655348)))
                {
                    for (int i = 0; i < txt.Length; i++)
                    {
                        String t = txt.Substring(i);
                        if (t.StartsWith(StringResources.LookupString(1782655245)))
                        {
                            endPos = i;

                            String text = txt.Substring(startPos, endPos - startPos);
							DetailDialog.Segment m = new DetailDialog.Segment(text, 0);
                            segments.Add(m);

                            idx = t.IndexOf(StringResources.LookupString(1782655355));
                            if (idx < 0)
                            {
                                return String.Empty;
                            }

                            text = t.Substring(StringResources.LookupString(1782655245).Length, idx - StringResources.LookupString(1782655245).Length);
							m = (DetailDialog.Segment)segments[segments.Count-1];
							if (m.type == 1)
							{
								segments.Add(new DetailDialog.Segment(StringResources.LookupString(1782698645), 0));
							}
							segments.Add(new DetailDialog.Segment(text, 1));

							// Moves past the close token, so the next plain text starts after the
							// marker.
							startPos = i + idx + StringResources.LookupString(1782655355).Length;
							i = startPos;
                        }
                    }

					System.Text.StringBuilder buf = new System.Text.StringBuilder(100);
                    for (int i = 0; i < segments.Count; i++)
                    {
						DetailDialog.Segment m = (DetailDialog.Segment)segments[i];
						// Only marker segments are written, each paired with the text segment
						// before it. For "Hi" followed by a 1000 marker, the output is one element
						// carrying 1000 and "Hi". SecurityElement.Escape keeps <, & and quotes in
						// user text from breaking the markup.
						if (m.type == 1)
                        {
							buf.Append(StringResources.LookupString(1782655245)).Append(System.Security.SecurityElement.Escape(m.text)).Append(StringResources.LookupString(1782655343));
							if (i == 0)
							{
								buf.Append(StringResources.LookupString(1782698645));
							}
							else
							{
								DetailDialog.Segment M = (DetailDialog.Segment)segments[i - 1];
								buf.Append(System.Security.SecurityElement.Escape(M.text));
							}
							buf.Append(StringResources.LookupString(1782655334));
                        }
                    }

                    return buf.ToString();
                }

                return String.Empty;
            }

            return String.Empty;
        }

        private void button4_Click(object sender, EventArgs e) //convert
        {
			String text = DetailDialog.ConvertToXml(richTextBox1.Text);
			if (text.Length == 0)
			{
				MessageBox.Show(StringResources.LookupString(1782655393));
				return;
			}

			markers = new ArrayList(10);
			if (text.Length > 0)
			{
				String doc;
				if (text.StartsWith(StringResources.LookupString(1782655279)))
				{
					doc = text;
				}
				else
				{
					doc = StringResources.LookupString(1782655440) + text + StringResources.LookupString(1782655430);
				}

				XmlTextReader parser = new XmlTextReader(new System.IO.StringReader(doc));
				parser.XmlResolver = null;
				String path = null;
				int marker = -1;
				String cdata = null;
				// A streaming parse. A marker element records its first attribute as the time;
				// Convert.ToInt32 throws on a non-numeric value, and nothing catches it. Text is
				// kept only while inside a marker element.
				while (parser.Read())
				{
					if (parser.NodeType == XmlNodeType.Element)
					{
						if (parser.Name.Equals(StringResources.LookupString(1782655250)))
						{
							path = StringResources.LookupString(1782655250);
							marker = Convert.ToInt32(parser.GetAttribute(0));
						}
						else
						{
							path = String.Empty;
						}
					}
					else if (parser.NodeType == XmlNodeType.Text)
					{
						if (path.Equals(StringResources.LookupString(1782655250)))
						{
							cdata = parser.Value;
						}
					}
					else if (parser.NodeType == XmlNodeType.EndElement)
					{
						// After each end element the text and time are reset, so the next Cue
						// cannot inherit them; Cue replaces null text with a default.
						DetailDialog.Cue m = new DetailDialog.Cue(cdata, marker);
						markers.Add(m);

						marker = -1;
						cdata = null;
					}
				}
				parser.Close();
			}

			System.Text.StringBuilder buf = new System.Text.StringBuilder(50);
			foreach (Object obj in markers)
			{
				DetailDialog.Cue m = (DetailDialog.Cue)obj;
				buf.Append(m.cueText);
			}
			richTextBox3.Text = buf.ToString();

			// Plays the file at the signal's path; its position events drive SpeakingListener.
			speechAgent = new AudioPlayer();
			speechAgent.Open(textBris1.GetWaveformView().GetSignal().GetPath());
			speechAgent.SubscribeStateChanged(new PositionCallback(SpeakingListener));
			speechAgent.Play();

			// Focus makes the caret moves from SpeakingListener visible.
			richTextBox3.Focus();
        }

		private void SpeakingListener(Object source, PositionEventArgs e)
		{
			// Scaled by 1000 to match the millisecond times that InsertMarker writes. A result of
			// 0 or -1 leaves the caret where it is.
			int idx = FindTextOffset((int)(e.GetProgressValue() * 1000.0));
			if (idx > 0)
			{
				richTextBox3.SelectionStart = idx;
			}
		}

		/// <summary>
		/// Maps a time to a character offset by linear interpolation within the cue that is
		/// playing. With cues ("Hello ",1000) and ("world",3000), time 2000 skips the first cue
		/// (textLen 6, prevTime 1000) and gives (1000*5)/2000 = 2, so the offset is 8. A time past
		/// the last cue returns -1.
		/// </summary>
		internal int FindTextOffset(int time)
		{
			if (time < 0)
			{
				Console.WriteLine(StringResources.LookupString(1782655314));
				return -1;
			}
			if (markers == null)
			{
				Console.WriteLine(StringResources.LookupString(1782655296));
				return -1;
			}

			int textLen = 0; int prevTime = 0;
			for (int i = 0; i < markers.Count; i++)
			{
				DetailDialog.Cue m = (DetailDialog.Cue)markers[i];
				if (m.endTime > time)
				{
					// No division by zero: endTime > time ≥ prevTime always holds here.
					int pos = ((time - prevTime) * m.cueText.Length) / (m.endTime - prevTime);
					return ((i == 0) ? pos : (pos + textLen));
				}
				else
				{
					textLen += m.cueText.Length;
				}
				prevTime = m.endTime;
			}
			return -1;
        }

        /// <summary>
        /// A cursor x below 0 means no position is selected on the waveform.
        /// </summary>
        private void button5_Click(object sender, EventArgs e) //insert marker
        {
			if (textBris1.GetWaveformView().GetCursorX() < 0)
			{
				MessageBox.Show(StringResources.LookupString(1782655150));
				return;
			}
			
			String text = InsertMarker(textBris1.GetWaveformView().GetCursorSeconds());
			if (text == null)
			{
				MessageBox.Show(StringResources.LookupString(1782656597));
				return;
			}
            richTextBox1.Text = text;
        }

        /// <summary>
        /// Splits the editor text at the caret and inserts the open token, the time and the close
        /// token. The time is truncated to milliseconds, so 1.2345 s becomes 1234.
        /// </summary>
        private String InsertMarker(double time)
        {
			if (richTextBox1.SelectionStart < 0)
			{
				return null;
			}

			int cursorPos = richTextBox1.SelectionStart;
			String ret;
			String[] temp_017 = new String[5];
			temp_017[0] = richTextBox1.Text.Substring(0, cursorPos);
			temp_017[1] = StringResources.LookupString(1782655245);
			temp_017[2] = ((int)(time * 1000)).ToString();
			temp_017[3] = StringResources.LookupString(1782655355);
			temp_017[4] = richTextBox1.Text.Substring(cursorPos, richTextBox1.Text.Length - cursorPos);
			ret = String.Concat(temp_017);
			return ret;
        }

        private void button6_Click(object sender, EventArgs e)
        {
            if (speechAgent != null)
            {
                speechAgent.Stop();
            }
        }

		/// <summary>
		/// Toggles between pause and play. Any other state, or no player yet, does nothing; errors
		/// are logged and shown.
		/// </summary>
		private void button8_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (speechAgent == null)
				{
					return;
				}

				PlaybackState state = speechAgent.GetPlayState();
				if (state == PlaybackState.Paused)
				{
					speechAgent.Play();
				}
				else if (state == PlaybackState.Playing)
				{
					speechAgent.Pause();
				}
			}
			catch (Exception e2)
			{
				Logger.LogError(StringResources.LookupString(1782701141), e2);
				MessageBox.Show(e2.Message);
			}
		}
        #endregion

        #region Private References
        private Button button3;
        private Button button2;
		private RichTextBox richTextBox1;
		private Button button1;
		private Button button4;
		private Button button5;
		private GroupBox groupBox2;
		private RichTextBox richTextBox3;
		private Button button6;
		private Button button8;
		private ZoomableView textBris1;
		private GroupBox groupBox1;
		/// <summary>
		/// Filled by button4 and read by FindTextOffset; null before the first preview.
		/// </summary>
		private ArrayList markers;
		private DetailBox template;
		private AudioPlayer speechAgent;
		#endregion

		/// <summary>
		/// Type 0 is plain text; type 1 is the text of a marker's time value.
		/// </summary>
		private sealed class Segment
		{
			internal String text;
			internal int type;
			
			internal Segment(String text, int type)
			{
				this.text = text;
				this.type = type;
			}
		}

		/// <summary>
		/// endTime is the millisecond time at which cueText finishes, the boundary FindTextOffset
		/// interpolates between.
		/// </summary>
		private sealed class Cue
		{
			internal String cueText;
			internal int endTime;

			internal Cue(String text, int time)
			{
				cueText = text;
				if (cueText == null)
				{
					cueText = StringResources.LookupString(1782698645);
				}

				endTime = time;
			}
		}
	}
