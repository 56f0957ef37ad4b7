/*
 * Shows a document's subtitle lines as a list of rows, each row pairing a number label with a
 * panel of per-line editors, and keeps the view, the lines array and the document in step while
 * lines are split or merged. SetLayout groups consecutive lines into rows by their summed
 * duration. ReplaceSection and ShiftSection rewrite the array and hand it back to the layout, then
 * renumber later editors and their stored references through ShiftCellsInRow and AdjustReference.
 * They then refill the touched rows, check links, refresh tooltips, select the edited cell and
 * mark the view dirty. The cell-counting searches assume rows cover the lines in order with one
 * editor per line. AnnotateRows adds word notes to the editors from a built-in word list and
 * ValueParser.TryLookup, caching meanings for one pass.
 */
using System;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.IO;

internal sealed class RecordListView : ListBaseControl
{
   /// <summary>
   /// Working copy of the layout's lines; every split or merge replaces it with a new array and
   /// passes that array back through layout.SetLines.
   /// </summary>
   private SubtitleLine[] lines;
   /// <summary>
   /// Dirty flag read by IsDirty; Reset clears it and a completed split or merge sets it.
   /// </summary>
   private bool editUnsaved;
   private LyricsDocument layout;
   /// <summary>
   /// Set by SetEditable and reported by IsEditable.
   /// </summary>
   private bool editable = true;
   /// <summary>
   /// Column tags passed to SetItem and GetItem: each row holds its number label in column LabelTag
   /// and its ItemPanel of editors in column PanelTag.
   /// </summary>
   internal static readonly int LabelTag = 0, 
                                PanelTag = 1;
   /// <summary>
   /// Threshold on the summed duration plus trailing gap of a row's lines; SetLayout closes a row
   /// once the running sum reaches it.
   /// </summary>
   private static readonly int OPTIMAL_NUMBER_OF_BEATS = 9;

   internal RecordListView()
   {
   }

   /// <summary>
   /// Возвращает ссылку на данные, содержащиеся в этом списке.
   /// </summary>
   internal LyricsDocument GetLayout(){return layout;}

   /// <summary>
   /// Drops the lines, the layout and the dirty flag, then removes every row.
   /// </summary>
   internal void Reset()
   {
      this.editUnsaved = false;
      this.lines = null;
      this.layout = null;
      this.RebuildRows();
   }

   internal void SetLayout(LyricsDocument _layout)
   {
      this.layout = _layout;
      // Clears existing rows first so a second call does not append to the old ones.
      if(Items.Count > 0)
         this.RebuildRows();
      this.lines = layout.GetLines();
      for(int i = 0; i < lines.Length; i++)
      {
         double sumDuration = lines[i].Duration() + lines[i].TrailingGap();
         int j = i + 1;
         for(;j < lines.Length; j++)
         {
            sumDuration += lines[j].Duration() + lines[j].TrailingGap();
            if(sumDuration >= OPTIMAL_NUMBER_OF_BEATS ||
               j == lines.Length - 1) break;
         }
         // Only reached when i is the last line: the inner loop never ran, so j is clamped back to
         // i for a one-line row.
         if(j == lines.Length) j = lines.Length - 1;
         AddRow(i, j);
         // Continues after the row's last line; the loop's increment then moves i to j + 1.
         i = j;
      }
      LogWriter.WriteLog("start to render tree...");
   }

   /// <summary>
   /// For each editor whose annotation is longer than three characters, splits the annotation on
   /// the delimiter characters, looks up each word and appends one Comment note listing
   /// word:meaning pairs. The meanings cache lives only for this call, so a word found once is not
   /// looked up again in the same pass.
   /// </summary>
   internal void AnnotateRows()
   {
      string[] knownWords = TextHelper.LoadEmbeddedWords();
      Dictionary<string, string> meanings = new Dictionary<string, string>(100);
      for(int i = 0; i < Items.Count; i++)
      {
         ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
         for(int j = 0; j < rowPanel.Controls.Count; j++)
         {
            SequenceEditor editor = (SequenceEditor)rowPanel.Controls[j];
            SubtitleLine line = editor.GetCurrentStep();
            if(line.Annotation() != null && line.Annotation().Length > 3)
            {
               StringBuilder notes = new StringBuilder(20);
               string[] tokens = line.Annotation().Split(
                  StringResources.LookupString(1782698645).ToCharArray());
               string word, meaning;
               foreach(string token in tokens)
               {
                  if(token.Length > 3)
                  {
                     // Tokens are filtered by raw length, but the letters-only lowercase form may
                     // be shorter; FindMeaning rejects any result under four letters.
                     word = TextHelper.KeepLetters(token).ToLower();
                     meaning = FindMeaning(word, meanings, knownWords);
                     if(meaning != null && meaning.Trim().Length > 2)
                     {
                        notes.Append(word).Append(':').Append(meaning).Append(
                           StringResources.LookupString(1782672172));
                     }
                  }
               }
               // An empty builder means no word produced a meaning, so no note is added.
               if(notes.Length > 2)
               {
                  Annotation note = new Annotation(notes.ToString(), ItemKind.Comment, 1);
                  editor.AppendItem(note);
               }
            }
         }
      }
   }

   /// <summary>
   /// Returns a meaning for the word, or null when the word is short, holds a non-letter, ends in a
   /// listed suffix without enough letters before it, matches a known word plus an allowed ending,
   /// or fails the lookup. Found meanings are cached in meanings and the word is appended to a
   /// word-list file. When the lookup fails and the word ends in one of two suffixes, the suffix is
   /// cut off and the shorter word is tried; the recursion ends because each call shortens the word
   /// and words under four letters return null.
   /// </summary>
   private string FindMeaning(string word, Dictionary<string, string> meanings, 
      string[] knownWords)
   {
      if(word == null || word.Length < 4)
         return null;
      for(int i = 0; i < word.Length; i++)
      {
         if(!char.IsLetter(word[i]))
            return null;
      }
      string meaning = null;
      // Each suffix group sets a minimum total length; shorter words ending in it are dropped
      // without a lookup.
      if(word.EndsWith(StringResources.LookupString(1782642065)) && word.Length < 5)
         return null;
      if(word.EndsWith(StringResources.LookupString(1782642057)) ||
         word.EndsWith(StringResources.LookupString(1782642048)) ||
         word.EndsWith(StringResources.LookupString(1782642171)) ||
         word.EndsWith(StringResources.LookupString(1782642162)) ||
         word.EndsWith(StringResources.LookupString(1782642157)))
      {
         if(word.Length < 6)
            return null;
      }
      if(word.EndsWith(StringResources.LookupString(1782642148)) ||
         word.EndsWith(StringResources.LookupString(1782642142)))
      {
         if(word.Length < 7)
            return null;
      }
      if(word.EndsWith(StringResources.LookupString(1782642120)) ||
         word.EndsWith(StringResources.LookupString(1782642117)))
      {
         if(word.Length < 8)
            return null;
      }
      // Only successful lookups are cached; words matched against the known list are scanned again
      // on each call.
      if(meanings.ContainsKey(word))
      {
         meaning = meanings[word];
      }
      else
      {
         bool needsLookup = true;
         for(int i = 0; i < knownWords.Length; i++)
         {
            // The scan stops at the first known word whose first character sorts after the word's,
            // so knownWords must be ordered by first character for every candidate to be reached.
            if(word[0] < knownWords[i][0])
               break;
            // A known word counts when the word equals it or extends it by one of the allowed
            // endings; either way meaning stays null and the word gets no note.
            if(word.StartsWith(knownWords[i]))
            {
               if(knownWords[i].Length == word.Length)
               {
                  needsLookup = false;
                  break;
               }
               string ending = word.Substring(knownWords[i].Length);
               if(ending.Equals(StringResources.LookupString(1782642065)) ||
                  ending.Equals(StringResources.LookupString(1782642057)) ||
                  ending.Equals(StringResources.LookupString(1782642048)) ||
                  ending.Equals(StringResources.LookupString(1782642148)) ||
                  ending.Equals(StringResources.LookupString(1782642157)) ||
                  ending.Equals(StringResources.LookupString(1782642142)) ||
                  ending.Equals(StringResources.LookupString(1782642120)) ||
                  ending.Equals(StringResources.LookupString(1782642117)) ||
                  ending.Equals(StringResources.LookupString(1782642171)) ||
                  ending.Equals(StringResources.LookupString(1782642162)) ||
                  ending.Equals(StringResources.LookupString(1782641982)))
               {
                  needsLookup = false;
                  break;
               }
            }
         }
         if(needsLookup)
         {
            if(ValueParser.TryLookup(word, out meaning))
            {
               // The word list lives in the parent directory of the per-user application data
               // folder; each found word is appended as one line.
               string wordListPath = Path.GetDirectoryName(Application.LocalUserAppDataPath) +
                  StringResources.LookupString(1782641961);
               using(StreamWriter writer = new StreamWriter(
                  new FileStream(wordListPath, FileMode.Append, FileAccess.Write)))
               {
                  writer.WriteLine(word);
               }
               meanings.Add(word, meaning);
            }
            else if(word.EndsWith(StringResources.LookupString(1782642065)) ||
               word.EndsWith(StringResources.LookupString(1782642057)))
            {
               // Cuts two characters for the first suffix and one for the second; if the word
               // still ends in the second suffix after the first cut, that is removed too before
               // the retry.
               if(word.EndsWith(StringResources.LookupString(1782642057)))
                  word = word.Substring(0, word.Length - 2);
               if(word.EndsWith(StringResources.LookupString(1782642065)))
                  word = word.Substring(0, word.Length - 1);
               return FindMeaning(word, meanings, knownWords);
            }
         }
      }
      return meaning;
   }

   /// <summary>
   /// Appends a row at the end; its label shows its zero-based row index and its panel gets editors
   /// for lines firstLine..lastLine of the lines field. Returns the new row index.
   /// </summary>
   internal int AddRow(int firstLine, int lastLine)
   {
      ListViewItem item = new ListViewItem();
      Items.Add(item);
      int row = Items.Count - 1;
      Label rowLabel = new Label();
      rowLabel.Text = row.ToString();
      SetItem(rowLabel, LabelTag, row);
      ItemPanel rowPanel = new ItemPanel();
      SetItem(rowPanel, PanelTag, row);
      rowPanel.AddItems(firstLine, lastLine, lines);
      return row;
   }
   
   /// <summary>
   /// Removes every row, last first, so each RemoveRow call takes the current last index and no
   /// remaining entry needs renumbering.
   /// </summary>
   internal void RebuildRows()
   {
      for(int i = Items.Count - 1; i >= 0; i--) 
         RemoveRow(i);
   }

   /// <summary>
   /// Looks past stepIndex, in row and cell order, for the first editor holding an unresolved
   /// reference of the given kind: an OptionsQuestion with negative MinSelections or a
   /// TranslationItem with negative LineIndex. Returns that editor's step index, not its row.
   /// Returns -1 when none is found or when the kind is neither of the two handled kinds.
   /// </summary>
   internal int FindFlaggedRow(ItemKind kind, int stepIndex)
   {
      switch(kind)
      {
         case ItemKind.QuestionOptionsAnswer:
         case ItemKind.Translation:
            for (int i=0; i<this.Items.Count; ++i) 
            {
               ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
               for(int j = 0; j < rowPanel.Controls.Count; j++)
               {
                  SequenceEditor editor = (SequenceEditor)rowPanel.Controls[j];
                  if(editor.GetStepIndex() > stepIndex
                     && editor.GetCurrentStep().Elements() != null)
                  {
                     for(int q = 0; q < editor.GetCurrentStep().Elements().Count; q++)
                     {
                        object element = editor.GetCurrentStep().Elements()[q];
                        if(element is OptionsQuestion && 
                           kind == ItemKind.QuestionOptionsAnswer)
                        {
                           OptionsQuestion question = (OptionsQuestion)element;
                           if(question.MinSelections < 0)
                           {
                              return editor.GetStepIndex();
                           }
                        }
                        if(element is TranslationItem && 
                           kind == ItemKind.Translation)
                        {
                           TranslationItem translation = (TranslationItem)element;
                           if(translation.LineIndex() < 0)
                           {
                              return editor.GetStepIndex();
                           }
                        }
                     }
                  }
               }
            }
            return -1;
      }
      return -1;
   }

   /// <summary>
   /// Removes a row's embedded cells and its list item, then renumbers the cell entries of later
   /// rows so their Row values keep matching the list item indices. A negative row does nothing.
   /// </summary>
   internal void RemoveRow(int row)
   {
      try
      {
         if (row >= 0)
         {
            // Matches are gathered first and removed in a second pass, so thelist is not being
            // enumerated while cells are removed.
            ArrayList itemsToRemove = new ArrayList(10);
            foreach(object obj in this.thelist) 
            {
               RowEntry item = (RowEntry)obj;
               if (item.Row == row)
               {
                  itemsToRemove.Add(obj);
               }
            }
            foreach(object obj in itemsToRemove) 
            {
               RowEntry item = (RowEntry)obj;
               if (item.Row == row)
               {
                  RemoveEmbeddedControl(item.Cell);
               }
            }
            this.Items.RemoveAt(row);
            // Example: removing row 2 of 5 moves the entries of rows 3 and 4 to rows 2 and 3.
            foreach(object obj in this.thelist) 
            {
               RowEntry item = (RowEntry)obj;
               if (item.Row > row)
               {
                  item.Row = item.Row - 1;
               }
            }
         }
      }
      catch(Exception exception)
      {
         // Errors are logged and, except for the one message text compared below, shown to the
         // user; the method does not rethrow.
         Logger.LogException(StringResources.LookupString(1782701141), exception);
         if(!exception.Message.Equals("InvalidOp_EnumNotStarted"))
           MessageBox.Show(exception.Message);
      }
   }

   internal bool IsDirty(){return editUnsaved;}
   internal void SetDirty(bool editUnsaved){this.editUnsaved = editUnsaved;}

   /// <summary>
   /// Finds the next editor after currentItem whose annotation contains the text, where X is the
   /// cell within the row and Y is the row. On a match it selects the row, focuses the editor and
   /// returns its (cell, row) position. It returns (0, 0) after the empty-text message and (-1, -1)
   /// when nothing matches before the end; the search does not wrap.
   /// </summary>
   internal Point SearchCell(string selectedControl, Point currentItem, 
      bool caseSensitive)
   {
      if (selectedControl == null || selectedControl.Length == 0)
      {
         MessageBox.Show(StringResources.LookupString(1782641944));
         return new Point(0, 0);
      }
      Point defaultCell;
      // A negative row starts the search at the first cell. Otherwise it starts one cell after the
      // current one, or at the first cell of the next row: in a three-cell row, (2, 5) starts the
      // search at (0, 6).
      if(currentItem.Y < 0)
         defaultCell = new Point(0, 0);
      else
      {
         ItemPanel currentRowPanel = (ItemPanel)GetItem(PanelTag, currentItem.Y);
         if(currentItem.X < currentRowPanel.Controls.Count - 1)
            defaultCell = new Point(currentItem.X + 1, currentItem.Y);
         else
            defaultCell = new Point(0, currentItem.Y + 1);
      }
      for(int i = defaultCell.Y; i < Items.Count; i++)
      {
         int curItemX = 0;
         if(i == defaultCell.Y)
             curItemX = defaultCell.X;
         ItemPanel curRowPanel = (ItemPanel)GetItem(PanelTag, i);
         for(int j = curItemX; j < curRowPanel.Controls.Count; j++)
         {
            SequenceEditor editor = (SequenceEditor)curRowPanel.Controls[j];
            if(editor.GetCurrentStep().Annotation() != null)
            {
               bool found = false;
               // The case-insensitive branch lowercases both texts before searching.
               if(caseSensitive)
               {
                  if(editor.GetCurrentStep().Annotation().IndexOf(
                     selectedControl) >= 0)
                  {
                     found = true;
                  }
               }
               else if(editor.GetCurrentStep().Annotation().ToLower().
                  IndexOf(selectedControl.ToLower()) >= 0)
               {
                  found = true;
               }
               if(found)
               {
                  Items[i].Selected = true;
                  this.SelectedItems[0].EnsureVisible();
                  editor.GetEntryBox().Focus();
                  return new Point(j, i);
               }
            }
         }//for inner
      }//for outer
      return new Point(-1, -1);
   }

   /// <summary>
   /// Returns the panel of the row holding stepIndex. Rows are walked in order: a row whose first
   /// step is past stepIndex means the previous row holds it, an exact match means this row does,
   /// and running off the end means the last row. Example: rows starting at steps 0, 3 and 7 give
   /// the row starting at 3 for step 5.
   /// </summary>
   internal ItemPanel FindRowPanel(int stepIndex)
   {
      // Only indexes inside the lines array are accepted.
      if (stepIndex < 0 || stepIndex >= lines.Length) 
         throw new IndexOutOfRangeException(StringResources.LookupString(1782642037));
      int row = 0;
      ItemPanel lastRowPanel = null;
      for(; row < Items.Count; row++)
      {
         lastRowPanel = (ItemPanel)GetItem(PanelTag, row);
         SequenceEditor firstEditor = (SequenceEditor)lastRowPanel.Controls[0];
         if(firstEditor.GetStepIndex() > stepIndex)
         {
            row--;
            return (ItemPanel)GetItem(PanelTag, row);
         }
         if(firstEditor.GetStepIndex() == stepIndex)
         {
            return lastRowPanel;
         }
      }
      return lastRowPanel;
   }
   
   /// <summary>
   /// Returns the editor for stepIndex using the same row walk as FindRowPanel, then searches the
   /// cells of the chosen row; after the walk it returns null when the last row lacks the step.
   /// </summary>
   internal SequenceEditor FindCell(int stepIndex)
   {
      int row = 0;
      ItemPanel rowPanel;
      SequenceEditor firstEditor;
      for(; row < Items.Count; row++)
      {
         rowPanel = (ItemPanel)GetItem(PanelTag, row);
         firstEditor = (SequenceEditor)rowPanel.Controls[0];
         if(firstEditor.GetStepIndex() > stepIndex)
         {
            row--;
            rowPanel = (ItemPanel)GetItem(PanelTag, row);
            for(int j = 0; j < rowPanel.Controls.Count; j++)
            {
               SequenceEditor editor = (SequenceEditor)rowPanel.Controls[j];
               if(editor.GetStepIndex() == stepIndex)
               {
                  return editor;
               }
            }
         }
         else if(firstEditor.GetStepIndex() == stepIndex)
         {
            return firstEditor;
         }
      }
      row--;
      ItemPanel lastRowPanel = (ItemPanel)GetItem(PanelTag, row);
      for(int j = 0; j < lastRowPanel.Controls.Count; j++)
      {
         SequenceEditor editor = (SequenceEditor)lastRowPanel.Controls[j];
         if(editor.GetStepIndex() == stepIndex)
         {
            return editor;
         }
      }
      return null;
   }

   /// <summary>
   /// Splits the line at lineIndex into firstPart and secondPart. The line at lineIndex must still
   /// be the same object as original; otherwise a message is shown and nothing changes. The two
   /// parts replace it in a new array, later editors and references move up by one, and the
   /// containing row is refilled with one more line.
   /// </summary>
   internal void ReplaceSection(SubtitleLine original, SubtitleLine firstPart, 
      SubtitleLine secondPart, int lineIndex)
   {
      if(!object.ReferenceEquals(lines[lineIndex], original))
      {
         MessageBox.Show(StringResources.LookupString(1782641994));
         return;
      }
      ToolStripStatusLabel statusStripMessageLabel = 
         ((AudioTextEditor)Parent).GetStatusLabel();
      int cellsCount = 0;
      // Finds the row holding lineIndex by adding up cell counts. Example: rows of 3 and 4 cells
      // and lineIndex 5 reach a count of 7 in the second row, giving positionInRow 5 + 4 - 7 = 2.
      for(int i = 0; i < Items.Count; i++) 
      {
         ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
         cellsCount += rowPanel.Controls.Count;
         if(cellsCount > lineIndex)
         {
            int positionInRow = lineIndex + rowPanel.Controls.Count - cellsCount;
            int firstStepInRow = ((SequenceEditor)rowPanel.Controls[0]).GetStepIndex();
            int lastStepInRow = ((SequenceEditor)
               rowPanel.Controls[rowPanel.Controls.Count - 1]).GetStepIndex();
            statusStripMessageLabel.Text = StringResources.LookupString(1782641838);
            // Removing and inserting at lineIndex leaves firstPart there and secondPart right
            // after it; the layout then gets the new array.
            ArrayList listTemp = new ArrayList(lines);
            listTemp.RemoveAt(lineIndex);
            listTemp.Insert(lineIndex, firstPart);
            listTemp.Insert(lineIndex + 1, secondPart);
            lines = (SubtitleLine[])listTemp.ToArray(typeof(SubtitleLine));
            layout.SetLines(lines);
            statusStripMessageLabel.Text = StringResources.LookupString(1782641808);
            // Starts at lineIndex + 1 because every old line from lineIndex + 1 on moves up by one.
            ShiftCellsInRow(lineIndex + 1, i, true);
            // Refills the row with its old range widened by one line, since the split adds a line
            // to it.
            rowPanel.AddItems(firstStepInRow, lastStepInRow + 1, lines);
            // The cell after the split point is then set to step lineIndex + 1, where secondPart
            // now sits.
            statusStripMessageLabel.Text = StringResources.LookupString(1782641797);
            ((SequenceEditor)rowPanel.Controls[positionInRow + 1]).SetStepIndex(lineIndex + 1);
            break;
         }
      }
      MessageBox.Show(StringResources.LookupString(1782641888));
      statusStripMessageLabel.Text = StringResources.LookupString(1782641708);
      // Link problems are shown in a read-only dialog that is not modal, so the method goes on to
      // refresh, select and mark dirty.
      string linkErrors = LinkValidator.CheckLinks(lines);
      if(linkErrors.Length > 0)
      {
         TextInputDialog dialog = new TextInputDialog();
         dialog.SetPrompt(StringResources.LookupString(1782641687));
         dialog.SetText(linkErrors);
         dialog.SetReadOnly(true);
         dialog.Show();
      }
      RefreshMarkers();
      SelectCell(lineIndex);
      editUnsaved = true;
   }

   /// <summary>
   /// Refreshes tooltips only for editors whose step has at least one element.
   /// </summary>
   internal void RefreshMarkers()
   {
      for(int i = 0; i < Items.Count; i++) 
      {
         ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
         for(int j = 0; j < rowPanel.Controls.Count; j++)
         {
            SequenceEditor editor = (SequenceEditor)rowPanel.Controls[j];
            if(editor.GetCurrentStep().Elements() != null && 
               editor.GetCurrentStep().Elements().Count > 0)
            {
               editor.RefreshToolTips();
            }
         }
      }
   }

   /// <summary>
   /// Merges the line at lineIndex with the following line, after the same object check as
   /// ReplaceSection. If the following line is in the same row, that row is refilled one line
   /// shorter. If it is the first line of the next row, this row keeps its range and the next row
   /// either shrinks by one line or is removed when that line was its only one.
   /// </summary>
   internal void ShiftSection(SubtitleLine line, int lineIndex)
   {
      if(!object.ReferenceEquals(lines[lineIndex], line))
      {
         MessageBox.Show(StringResources.LookupString(1782641994));
         return;
      }
      ToolStripStatusLabel statusStripMessageLabel = 
         ((AudioTextEditor)Parent).GetStatusLabel();
      int cellsCount = 0;
      for(int i = 0; i < Items.Count; i++) 
      {
         ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
         cellsCount += rowPanel.Controls.Count;
         if(cellsCount > lineIndex)
         {
            int firstStepInRow = ((SequenceEditor)rowPanel.Controls[0]).GetStepIndex();
            int lastStepInRow = ((SequenceEditor)
               rowPanel.Controls[rowPanel.Controls.Count - 1]).GetStepIndex();
            // True when the next line sits in the same row. Example: a row holding steps 4..7
            // gives cellsCount 8, so lineIndex 5 merges within the row while lineIndex 7 takes the
            // cross-row path below.
            if(cellsCount > lineIndex + 1)
            {
               ArrayList listTemp = new ArrayList(lines);
               statusStripMessageLabel.Text = StringResources.LookupString(1782641787);
               // MergeWithLine changes line in place before the next line is dropped from the
               // copy.
               line.MergeWithLine(lines[lineIndex + 1]);
               listTemp.RemoveAt(lineIndex + 1);
               lines = (SubtitleLine[])listTemp.ToArray(typeof(SubtitleLine));
               layout.SetLines(lines);
               // Later steps need renumbering only when something follows the removed line. The
               // first step to move is lineIndex + 2; when that step lies at or beyond
               // firstStepInRow plus the row's cell count and a next row exists, the shift starts
               // at the next row. Example: row 4..7 and lineIndex 5 give step 7, still in this
               // row, so the shift starts here and step 7 becomes 6.
               if(lineIndex + 1 < listTemp.Count)
               {
                  if(lineIndex + 2 >= rowPanel.Controls.Count + firstStepInRow && 
                     i < Items.Count - 1)
                     ShiftCellsInRow(lineIndex + 2, i + 1, false);
                  else
                     ShiftCellsInRow(lineIndex + 2, i, false);
               }
               statusStripMessageLabel.Text = StringResources.LookupString(1782641797);
               // The row loses one cell, so its range ends one step earlier.
               rowPanel.AddItems(firstStepInRow, lastStepInRow - 1, lines);
               break;
            }
            // Cross-row merge: the following line is the first cell of the next row.
            ItemPanel nextRowPanel = (ItemPanel)GetItem(PanelTag, i + 1);
            int lastStepInNextRow = ((SequenceEditor)
               nextRowPanel.Controls[nextRowPanel.Controls.Count - 1]).GetStepIndex();
            ArrayList mergedList = new ArrayList(lines);
            line.MergeWithLine(lines[lineIndex + 1]);
            mergedList.RemoveAt(lineIndex + 1);
            lines = (SubtitleLine[])mergedList.ToArray(typeof(SubtitleLine));
            layout.SetLines(lines);
            if(lineIndex + 1 < mergedList.Count)
            {
               if(lineIndex + 2 >= rowPanel.Controls.Count + firstStepInRow && 
                  i < Items.Count - 1)
                  ShiftCellsInRow(lineIndex + 2, i + 1, false);
               else
                  ShiftCellsInRow(lineIndex + 2, i, false);
            }
            statusStripMessageLabel.Text = StringResources.LookupString(1782641797);
            // Refilled with its same range; its last line is now the merged one.
            rowPanel.AddItems(firstStepInRow, lastStepInRow, lines);
            // Example: a next row of steps 8..10 becomes 8..9; a next row holding only step 8
            // gives 7 >= 8, which is false, so that row is removed.
            if(lastStepInNextRow - 1 >= lastStepInRow + 1)
            {
               nextRowPanel.AddItems(lastStepInRow + 1, lastStepInNextRow - 1, lines);
               break;
            }
            RemoveRow(i + 1);
            break;
         }
      }
      statusStripMessageLabel.Text = StringResources.LookupString(1782641708);
      string linkErrors = LinkValidator.CheckLinks(lines);
      if(linkErrors.Length > 0)
      {
         TextInputDialog dialog = new TextInputDialog();
         dialog.SetPrompt(StringResources.LookupString(1782641687));
         dialog.SetText(linkErrors);
         dialog.SetReadOnly(true);
         dialog.Show();
      }
      RefreshMarkers();
      SelectCell(lineIndex);
      editUnsaved = true;
   }

   /// <summary>
   /// Selects the row holding stepIndex, scrolls it into view and focuses that cell's entry box.
   /// The cell is found by counting cells, so step 5 in rows of 3 and 4 cells is cell 2 of the
   /// second row. An index past the last cell does nothing.
   /// </summary>
   internal void SelectCell(int stepIndex)
   {
      int cellsBefore = 0;
      for(int i = 0; i < Items.Count; i++) 
      {
         ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
         if(cellsBefore + rowPanel.Controls.Count > stepIndex)
         {
            Items[i].Selected = true;
            SelectedItems[0].EnsureVisible();
            SequenceEditor editor = (SequenceEditor)rowPanel.Controls[stepIndex - cellsBefore];
            editor.GetEntryBox().Focus();
            return;
         }
         cellsBefore += rowPanel.Controls.Count;
      }
   }

   /// <summary>
   /// Updates one stored line reference for a shift starting at fromStep: an OptionsQuestion keeps
   /// it in MinSelections and a TranslationItem in LineIndex, and any other element type throws. A
   /// reference at or past fromStep moves by one in the shift direction, and the option
   /// LinkValidator finds for the new target gets its second index moved the same way. A reference
   /// before fromStep keeps its value while its option's index still moves.
   /// </summary>
   private void AdjustReference(int fromStep, object element, bool upwards)
   {
      int target = -1;
      OptionsQuestion question = null;
      TranslationItem translation = null;
      if(element is OptionsQuestion)
      {
         question = (OptionsQuestion)element;
         target = question.MinSelections;
      }
      else if(element is TranslationItem)
      {
         translation = (TranslationItem)element;
         target = translation.LineIndex();
      }
      else
      {
         throw new ApplicationException(StringResources.LookupString(1782641770));
      }
      // Example: splitting at lineIndex 3 shifts up from 4, so a reference to 6 becomes 7.
      if(target >= fromStep)
      {
         if(element is OptionsQuestion)
         {
            if(upwards)
            {
               question.MinSelections++;
               target = question.MinSelections;
            }
            else
            {
               question.MinSelections--;
               target = question.MinSelections;
            }
         }
         else if(upwards)
         {
            translation.LineIndex(translation.LineIndex() + 1);
            target = translation.LineIndex();
         }
         else
         {
            translation.LineIndex(translation.LineIndex() - 1);
            target = translation.LineIndex();
         }
         IndexedOption option = LinkValidator.FindLinkTarget(target, element, lines);
         if(option != null)
         {
            if(upwards)
            {
               option.SetIndex2(option.GetIndex2() + 1);
               return;
            }
            option.SetIndex2(option.GetIndex2() - 1);
            return;
         }
      }
      else if(upwards || !upwards && target < fromStep - 1)
      {
         IndexedOption option = LinkValidator.FindLinkTarget(target, element, lines);
         if(option != null)
         {
            if(upwards)
            {
               option.SetIndex2(option.GetIndex2() + 1);
               return;
            }
            option.SetIndex2(option.GetIndex2() - 1);
            return;
         }
      }
      else
      {
         if(question != null)
         {
            question.MinSelections--;
            return;
         }
         if(translation != null)
         {
            translation.LineIndex(translation.LineIndex() - 1);
         }
      }
   }

   /// <summary>
   /// Moves step indices by one for editors at or past fromStep in the given row and for every
   /// editor in later rows. Each moved editor's scored questions with a non-negative MinSelections
   /// and translations with a non-negative LineIndex are passed to AdjustReference.
   /// </summary>
   internal void ShiftCellsInRow(int fromStep, int row, bool upwards)
   {
      ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, row);
      for(int i = 0; i < rowPanel.Controls.Count; i++)
      {
         SequenceEditor editor = (SequenceEditor)rowPanel.Controls[i];
         if(editor.GetStepIndex() >= fromStep)
         {
            if(upwards)
               editor.SetStepIndex(editor.GetStepIndex() + 1);
            else
               editor.SetStepIndex(editor.GetStepIndex() - 1);
            if(editor.GetCurrentStep().Elements() != null)
            {
               for(int q = 0; q < editor.GetCurrentStep().Elements().Count; q++)
               {
                  if(editor.GetCurrentStep().Elements()[q] is OptionsQuestion)
                  {
                     OptionsQuestion question = (OptionsQuestion)editor.GetCurrentStep().Elements()[q];
                     if(question.HasScore && question.MinSelections >= 0)
                        AdjustReference(fromStep, question, upwards);
                  }
                  else if(editor.GetCurrentStep().Elements()[q] is TranslationItem)
                  {
                     TranslationItem translation = (TranslationItem)editor.GetCurrentStep().Elements()[q];
                     if(translation.LineIndex() >= 0)
                        AdjustReference(fromStep, translation, upwards);
                  }
               }
            }
         }
      }
      // Later rows are shifted whole, without comparing their steps to fromStep.
      for(int i = row + 1; i < Items.Count; i++)
      {
         ItemPanel nextRowPanel = (ItemPanel)GetItem(PanelTag, i);
         for(int j = 0; j < nextRowPanel.Controls.Count; j++)
         {
            SequenceEditor editor = (SequenceEditor)nextRowPanel.Controls[j];
            if(upwards)
               editor.SetStepIndex(editor.GetStepIndex() + 1);
            else
               editor.SetStepIndex(editor.GetStepIndex() - 1);
            if(editor.GetCurrentStep().Elements() != null)
            {
               for(int q = 0; q < editor.GetCurrentStep().Elements().Count; q++)
               {
                  if(editor.GetCurrentStep().Elements()[q] is OptionsQuestion)
                  {
                     OptionsQuestion question = (OptionsQuestion)editor.GetCurrentStep().Elements()[q];
                     if(question.HasScore && question.MinSelections >= 0)
                        AdjustReference(fromStep, question, upwards);
                  }
                  else if(editor.GetCurrentStep().Elements()[q] is TranslationItem)
                  {
                     TranslationItem translation = (TranslationItem)editor.GetCurrentStep().Elements()[q];
                     if(translation.LineIndex() >= 0)
                        AdjustReference(fromStep, translation, upwards);
                  }
               }
            }
         }
      }
   }

   /// <summary>
   /// Stores the flag; true makes the editors writable and false sets them read-only.
   /// </summary>
   internal void SetEditable(bool enable)
   {
      // Applies the flag to every editor in every current row.
      editable = enable;
      if(editable)
      {
         for(int i = 0; i < Items.Count; i++) 
         {
            ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
            foreach(SequenceEditor child in rowPanel.Controls)
            {
               child.SetReadOnly(false);
            }
         }
      }
      else
      {
         for(int i = 0; i < Items.Count; i++) 
         {
            ItemPanel rowPanel = (ItemPanel)GetItem(PanelTag, i);
            foreach(SequenceEditor child in rowPanel.Controls)
            {
               child.SetReadOnly(true);
            }
         }      
      }
   }

   internal bool IsEditable(){return editable;}
}
