/*
 * Extends a rich text box with an empty context menu and a double-click handler. The handler
 * appends the trimmed selection to a web search URL and opens it in a new BrowserForm. A key
 * filter blocks copy and cut shortcuts for selections longer than 20 characters.
 */
using System;
using System.Windows.Forms;

#pragma warning disable 1591

internal sealed class RichTextPane : System.Windows.Forms.RichTextBox {
  private System.Windows.Forms.ContextMenu contextMenu1 = new System.Windows.Forms.ContextMenu();

  //
  // Constructors
  //
  internal RichTextPane() {
    this.ContextMenu = contextMenu1;
    this.MouseDoubleClick += new MouseEventHandler(richTextBox1_MouseDoubleClick);
  }

  protected sealed override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, Keys keyData) {
    if (keyData == (System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control) ||
      keyData == (System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control)) {
      // Returning true marks the key as handled, so copy or cut does nothing. Returning false
      // leaves the key to the control's normal handling.
      if (this.SelectedText.Length > 20) {
        return true;
      } else {
        return false;
      }
    }
    return base.ProcessCmdKey(ref msg, keyData);
  }

  private void richTextBox1_MouseDoubleClick(object sender, MouseEventArgs e) {
    string selectedText = this.SelectedText.Trim();
    string url = "http://www.google.com/search?q=" + selectedText;
    BrowserForm nb = new BrowserForm();
    nb.Navigate(url);
    nb.Show();
  }
}
