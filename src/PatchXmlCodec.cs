/*
 * Rebuilds numbered versions of an XML element from a base text and a list of patch elements.
 * FindPatchNode splits the root element into lines, gathers every patch element and asks
 * ResolveElementAt for the newest number. ResolveElementAt follows each patch's base number back
 * to the base text, applies that chain oldest first through ApplyPatch and parses the joined lines
 * with ParseJoinedXml. New patches come from DiffElements, which diffs the indented text of two
 * elements line by line and encodes the hunks with BuildPatchElement. The other helpers read and
 * write encoded files, send failing inputs as reports, and parse XML through ReadDocument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

internal sealed partial class PatchXmlCodec
{
  /// <summary>
  /// Builds the document node by node: parent tracks the open element, new elements nest under it,
  /// attributes are copied as plain values, and text or CDATA sets the open element's InnerText, so
  /// the last text run of an element replaces earlier content. Comments and whitespace nodes are
  /// not copied.
  /// </summary>
  internal static XmlDocument ReadDocument(XmlTextReader reader)
  {
    // With no resolver, external entities and DTDs are not fetched.
    reader.XmlResolver = null;
    XmlDocument doc = new XmlDocument();
    XmlNode parent = null;
    XmlNode current = null;
    bool rootCreated = false;
    while (reader.Read())
    {
      switch (reader.NodeType)
      {
        case XmlNodeType.Element:
          bool isEmpty = reader.IsEmptyElement;
          if (!rootCreated)
          {
            parent = doc.CreateElement(reader.Name);
            current = parent;
            doc.AppendChild(parent);
            rootCreated = true;
          }
          else
          {
            current = doc.CreateElement(reader.Name);
            parent.AppendChild(current);
            parent = current;
          }
          while (reader.MoveToNextAttribute())
          {
            XmlAttribute attribute = doc.CreateAttribute(reader.Name);
            attribute.Value = reader.Value;
            current.Attributes.Append(attribute);
          }
          // An empty element gets no EndElement from the reader, so it is closed right after its
          // attributes are read.
          if (isEmpty)
          {
            parent = current.ParentNode;
            current = parent;
          }
          break;
        case XmlNodeType.EndElement:
          parent = current.ParentNode;
          current = parent;
          break;
        case XmlNodeType.Text:
        case XmlNodeType.CDATA:
          current.InnerText = reader.Value;
          break;
        case XmlNodeType.Attribute:
          break;
      }
    }
    return doc;
  }

  internal static XmlNode FindPatchNode(XmlDocument doc, ref string[] lines, ref List<XmlElement> patches)
  {
    if (doc == null)
    {
      throw new ArgumentException(StringResources.LookupString(1782619709));
    }
    // XmlNodeList gives null for an index past its end, so a missing root tag reaches the check
    // below instead of throwing.
    XmlElement root = (XmlElement)doc.GetElementsByTagName(StringResources.LookupString(1782664638))[0];
    if (root == null)
    {
      throw new ArgumentException(StringResources.LookupString(1782619685));
    }
    lines = SplitToLines(root);
    XmlNodeList nodes = doc.GetElementsByTagName(StringResources.LookupString(1782639667));
    // The caller's list is reused and cleared so it ends holding exactly this document's patch
    // elements, in document order.
    if (patches == null)
    {
      patches = new List<XmlElement>(5);
    }
    if (patches.Count > 0)
    {
      patches.Clear();
    }
    foreach (XmlNode node in nodes)
    {
      patches.Add((XmlElement)node);
    }
    if (patches.Count == 0)
    {
      return root;
    }
    XmlElement last = patches[patches.Count - 1];
    // The last patch's number attribute names the newest version, which is what gets rebuilt.
    int number = int.Parse(last.Attributes[StringResources.LookupString(1782687552)].Value);
    return ResolveElementAt(number, patches, lines);
  }

  /// <summary>
  /// Version 1 is the base lines and version n comes from the patch at list index n - 2, so valid
  /// numbers run from 1 to patches.Count + 1; anything else throws.
  /// </summary>
  internal static XmlElement ResolveElementAt(int number, List<XmlElement> patches, string[] lines)
  {
    if (patches == null || patches.Count == 0)
    {
      return ParseJoinedXml(new List<string>(lines));
    }
    int index = number - 2;
    if (index < -1 || index >= patches.Count)
    {
      throw new ArgumentException(StringResources.LookupString(1782619658));
    }
    if (number == 1)
    {
      return ParseJoinedXml(new List<string>(lines));
    }
    ArrayList chain = new ArrayList(10);
    chain.Add(index);
    // Walks back through base numbers until a patch based on version 1 or index 0 is reached. For
    // number 4, patch 2 with base 3 adds index 1, whose base 2 adds index 0: chain 2,1,0, reversed
    // to 0,1,2 so the oldest applies first.
    while (index > 0)
    {
      XmlElement patch = patches[index];
      int.Parse(patch.Attributes[StringResources.LookupString(1782687552)].Value);
      int baseNumber = int.Parse(patch.Attributes[StringResources.LookupString(1782663675)].Value);
      index = baseNumber - 2;
      if (index < 0)
      {
        break;
      }
      chain.Add(index);
    }
    int[] order = (int[])chain.ToArray(typeof(int));
    Array.Reverse(order);
    if (order.Length == 0)
    {
      throw new ArgumentException(StringResources.LookupString(1782619767));
    }
    // ApplyPatch returns a new list each time, so the lines passed in are never changed.
    List<string> result = new List<string>(lines);
    for (int i = 0; i < order.Length; i++)
    {
      result = ApplyPatch(result, patches[order[i]]);
    }
    return ParseJoinedXml(result);
  }

  /// <summary>
  /// Lines are concatenated with no separator; the parsed document's first child, its root element,
  /// is returned.
  /// </summary>
  internal static XmlElement ParseJoinedXml(List<string> lines)
  {
    StringBuilder sb = new StringBuilder(200);
    foreach (string line in lines)
    {
      sb.Append(line);
    }
    XmlTextReader reader = new XmlTextReader(new StringReader(sb.ToString()));
    XmlDocument doc = ReadDocument(reader);
    return (XmlElement)doc.FirstChild;
  }

  /// <summary>
  /// Encodes hunks as children of a new patch element: deletions record source index and length,
  /// additions record destination index, anchor line and new text, replacements record both indexes
  /// and new text, and unchanged hunks only move the anchor.
  /// </summary>
  internal static XmlElement BuildPatchElement(LineReader source, LineReader destination, ArrayList hunks, XmlDocument doc)
  {
    XmlElement patch = doc.CreateElement(StringResources.LookupString(1782639667));
    // lastLine is the last source line covered by the previous delete, unchanged or replace hunk,
    // and ApplyPatch inserts added lines right after it: after an unchanged hunk at 0 of length 3
    // it is 2, so two added lines land at 3 and 4.
    int lastLine = 0;
    foreach (DiffHunk hunk in hunks)
    {
      // A hunk starting past the last source line sends both texts in a report.
      if (hunk.GetSourceIndex() >= source.GetLines().Count)
      {
        ReportMismatch(StringResources.LookupString(1782619742), source, destination);
      }
      switch (hunk.GetKind())
      {
        case HunkKind.DeleteSource:
          XmlElement deletion = doc.CreateElement(StringResources.LookupString(1782618540));
          deletion.SetAttribute(StringResources.LookupString(1782618534), hunk.GetSourceIndex().ToString());
          deletion.SetAttribute(StringResources.LookupString(1782701445), hunk.GetLength().ToString());
          patch.AppendChild(deletion);
          lastLine = hunk.GetSourceIndex() + hunk.GetLength() - 1;
          break;
        case HunkKind.AddDestination:
          XmlElement addition = doc.CreateElement(StringResources.LookupString(1782618519));
          addition.SetAttribute(StringResources.LookupString(1782618497), hunk.GetDestinationIndex().ToString());
          addition.SetAttribute(StringResources.LookupString(1782618534), lastLine.ToString());
          for (int i = 0; i < hunk.GetLength(); i++)
          {
            XmlElement addedLine = doc.CreateElement(StringResources.LookupString(1782618622));
            addedLine.InnerText = ((SortableKey)destination.GetEntry(hunk.GetDestinationIndex() + i)).name;
            addition.AppendChild(addedLine);
          }
          patch.AppendChild(addition);
          break;
        case HunkKind.NoChange:
          lastLine = hunk.GetSourceIndex() + hunk.GetLength() - 1;
          break;
        case HunkKind.Replace:
          XmlElement replacement = doc.CreateElement(StringResources.LookupString(1782648321));
          replacement.SetAttribute(StringResources.LookupString(1782618534), hunk.GetSourceIndex().ToString());
          replacement.SetAttribute(StringResources.LookupString(1782618497), hunk.GetDestinationIndex().ToString());
          for (int i = 0; i < hunk.GetLength(); i++)
          {
            XmlElement newLine = doc.CreateElement(StringResources.LookupString(1782618622));
            newLine.InnerText = ((SortableKey)destination.GetEntry(hunk.GetDestinationIndex() + i)).name;
            replacement.AppendChild(newLine);
          }
          patch.AppendChild(replacement);
          lastLine = hunk.GetSourceIndex() + hunk.GetLength() - 1;
          break;
      }
    }
    return patch;
  }

  /// <summary>
  /// Joins each side's lines into UTF-8 text, compresses each under its own entry name, sends both
  /// as report attachments, then calls Application.Exit.
  /// </summary>
  private static void ReportMismatch(string subject, LineReader source, LineReader destination)
  {
    List<byte[]> data = new List<byte[]>(2);
    List<string> names = new List<string>(2);
    StringBuilder sourceText = new StringBuilder();
    foreach (string line in source.GetLines())
    {
      sourceText.Append(line);
    }
    data.Add(ZipHelper.CompressWithEntry(Encoding.UTF8.GetBytes(sourceText.ToString()), StringResources.LookupString(1782618603), StringResources.LookupString(1782662392)));
    names.Add(StringResources.LookupString(1782618603));
    StringBuilder destinationText = new StringBuilder();
    foreach (string line in destination.GetLines())
    {
      destinationText.Append(line);
    }
    data.Add(ZipHelper.CompressWithEntry(Encoding.UTF8.GetBytes(destinationText.ToString()), StringResources.LookupString(1782618586), StringResources.LookupString(1782662392)));
    names.Add(StringResources.LookupString(1782618586));
    Logger.SendReport(subject, StringResources.LookupString(1782618560), data, names);
    Application.Exit();
  }

  /// <summary>
  /// Works on a copy. Deletions and replacements use original indexes, since deleted lines are only
  /// set to null and nothing shifts yet. Additions then run last to first, so each insertion leaves
  /// earlier anchors valid. A final backward pass drops the nulls and checks the remaining lines.
  /// </summary>
  internal static List<string> ApplyPatch(List<string> lines, XmlElement patch)
  {
    List<string> result = new List<string>(lines);
    int index = 0;
    // The child's name selects the action, read by the names BuildPatchElement writes; other
    // children are ignored in this pass.
    foreach (XmlElement change in patch.ChildNodes)
    {
      // Every change element carries this index attribute, additions included, so the read
      // precedes the name test.
      index = int.Parse(change.Attributes[StringResources.LookupString(1782618534)].Value);
      if (change.Name == StringResources.LookupString(1782618540))
      {
        int count = int.Parse(change.Attributes[StringResources.LookupString(1782701445)].Value);
        for (int i = 0; i < count; i++)
        {
          result[index + i] = null;
        }
      }
      else if (change.Name == StringResources.LookupString(1782648321))
      {
        XmlNodeList replaced = change.GetElementsByTagName(StringResources.LookupString(1782618622));
        int offset = 0;
        foreach (XmlNode replacedLine in replaced)
        {
          // Replacement lines overwrite consecutive slots from the recorded index without changing
          // the list length.
          result[index + offset] = replacedLine.InnerText;
          offset++;
        }
      }
    }
    XmlNodeList additions = patch.GetElementsByTagName(StringResources.LookupString(1782618519));
    if (additions != null)
    {
      for (int i = additions.Count - 1; i >= 0; i--)
      {
        XmlElement addition = (XmlElement)additions[i];
        index = int.Parse(addition.Attributes[StringResources.LookupString(1782618534)].Value);
        XmlNodeList added = addition.GetElementsByTagName(StringResources.LookupString(1782618622));
        for (int j = 0; j < added.Count; j++)
        {
          result.Insert(index + j + 1, added[j].InnerText);
        }
      }
    }
    // Walking backward lets RemoveAt drop null slots without shifting lines still to be visited.
    for (int i = result.Count - 1; i >= 0; i--)
    {
      string line = result[i];
      if (line != null)
      {
        // A line holding the marker string more than once stops the whole patch with an exception
        // naming that line.
        if (line.IndexOf(StringResources.LookupString(1782671487)) != line.LastIndexOf(StringResources.LookupString(1782671487)))
        {
          throw new ApplicationException(StringResources.LookupString(1782618392) + line);
        }
        // Lines lacking a '\n' get a fixed suffix appended; others are kept as they are.
        if (line.IndexOf('\n') < 0)
        {
          line += StringResources.LookupString(1782701049);
          result[i] = line;
        }
      }
      else
      {
        result.RemoveAt(i);
      }
    }
    return result;
  }

  /// <summary>
  /// Writes the element with indentation into a string, the line layout DiffElements compares.
  /// </summary>
  private static StringReader ToIndentedReader(XmlElement element)
  {
    StringBuilder sb = new StringBuilder(1000);
    XmlTextWriter writer = new XmlTextWriter(new StringWriter(sb));
    writer.Formatting = Formatting.Indented;
    element.WriteTo(writer);
    return new StringReader(sb.ToString());
  }

  /// <summary>
  /// Throws for any element but the root tag FindPatchNode looks up. Writes the start tag and
  /// attributes, the first child unchanged, then a wrapper element holding each line of a
  /// LyricsDocument built from the element, and closes both.
  /// </summary>
  internal static void WriteFormattedElement(XmlElement element, XmlTextWriter writer)
  {
    writer.Formatting = Formatting.Indented;
    if (!element.Name.Equals(StringResources.LookupString(1782664638)))
    {
      throw new ApplicationException(StringResources.LookupString(1782618474));
    }
    writer.WriteStartElement(element.Name);
    foreach (XmlAttribute attribute in element.Attributes)
    {
      attribute.WriteTo(writer);
    }
    element.FirstChild.WriteTo(writer);
    writer.WriteStartElement(StringResources.LookupString(1782648513));
    LyricsDocument lyrics = new LyricsDocument(element);
    for (int i = 0; i < lyrics.GetLines().Length; i++)
    {
      lyrics.GetLines()[i].WriteXml(writer);
    }
    writer.WriteEndElement();
    writer.WriteEndElement();
  }

  /// <summary>
  /// Returns null when the diff is one unchanged hunk, that is, the texts match line for line;
  /// otherwise a patch element carrying a hash of each side.
  /// </summary>
  internal static XmlElement DiffElements(XmlElement source, XmlElement destination, XmlDocument doc)
  {
    StringReader sourceReader = ToIndentedReader(source);
    StringReader destinationReader = ToIndentedReader(destination);
    string sourceText = sourceReader.ReadToEnd();
    string destinationText = destinationReader.ReadToEnd();
    LineReader sourceLines = new LineReader(new StringReader(sourceText));
    LineReader destinationLines = new LineReader(new StringReader(destinationText));
    DiffEngine engine = new DiffEngine();
    engine.CompareWithMode(sourceLines, destinationLines, DiffMode.Thorough);
    ArrayList hunks = engine.GetDifferences();
    if (hunks.Count == 1)
    {
      DiffHunk only = (DiffHunk)hunks[0];
      if (only.GetKind() == HunkKind.NoChange)
      {
        return null;
      }
    }
    // Hashes are taken over the UTF-16 bytes of the indented texts.
    UnicodeEncoding encoding = new UnicodeEncoding();
    string sourceHash = HashHelper.ComputeHash(encoding.GetBytes(sourceText));
    string destinationHash = HashHelper.ComputeHash(encoding.GetBytes(destinationText));
    XmlElement patch = BuildPatchElement(sourceLines, destinationLines, hunks, doc);
    patch.SetAttribute(StringResources.LookupString(1782618449), sourceHash);
    patch.SetAttribute(StringResources.LookupString(1782618447), destinationHash);
    return patch;
  }

  /// <summary>
  /// Writes indented UTF-8 without a byte order mark; Flush moves buffered output into the stream
  /// before ToArray.
  /// </summary>
  internal static byte[] SerializeToBytes(XmlElement element)
  {
    if (element == null)
    {
      throw new ArgumentNullException(StringResources.LookupString(1782618301));
    }
    MemoryStream stream = new MemoryStream(100);
    XmlTextWriter writer = new XmlTextWriter(stream, new UTF8Encoding(false));
    writer.Formatting = Formatting.Indented;
    element.WriteTo(writer);
    writer.Flush();
    return stream.ToArray();
  }

  /// <summary>
  /// Derives a path in the app data folder from a file name stored in one element's attribute. When
  /// no file is there, another element's base64 text is decoded and written to it; an existing file
  /// is reused as is. The path then goes to Archive.Extract, whose result is returned.
  /// </summary>
  internal static string LoadEmbeddedPath(string fileName)
  {
    string text = Encoding.UTF8.GetString(FileCodec.ReadDecodedFile(fileName));
    string path = null;
    using (XmlTextReader reader = new XmlTextReader(new StringReader(text)))
    {
      // Normalization off leaves text and line ends as read.
      reader.Normalization = false;
      XmlDocument doc = ReadDocument(reader);
      path = AppState.appDataDirectory + StringResources.LookupString(1782700573) + Path.GetFileNameWithoutExtension(doc.GetElementsByTagName(StringResources.LookupString(1782695055))[0].Attributes[StringResources.LookupString(1782695162)].Value) + StringResources.LookupString(1782701144);
      if (!File.Exists(path))
      {
        string content = doc.GetElementsByTagName(StringResources.LookupString(1782695151))[0].InnerText;
        byte[] data = Convert.FromBase64String(content);
        using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create)))
        {
          writer.Write(data);
          writer.Close();
        }
      }
      reader.Close();
    }
    return Archive.Extract(path);
  }

  /// <summary>
  /// Swaps one marker string for another inside the block from the start marker to the first end
  /// marker after it, direction chosen by comment, and writes the decoded file back. Each failure
  /// reports the raw file, shows a message and returns without writing.
  /// </summary>
  internal static void ToggleCommentBlock(bool comment, string fileName)
  {
    byte[] data = FileCodec.ReadDecodedFile(fileName);
    string text = Encoding.UTF8.GetString(data);
    StringBuilder sb = new StringBuilder(text);
    int start = text.IndexOf(StringResources.LookupString(1782618265));
    // A start marker at index 0 counts as missing, the same as not found.
    if (start <= 0)
    {
      ReportFile(fileName, StringResources.LookupString(1782618252));
      MessageBox.Show(fileName + StringResources.LookupString(1782618337));
      return;
    }
    int end = text.IndexOf(StringResources.LookupString(1782632958), start);
    if (end < 0)
    {
      ReportFile(fileName, StringResources.LookupString(1782618317));
      MessageBox.Show(fileName + StringResources.LookupString(1782618337));
      return;
    }
    if (comment)
    {
      // The range runs from start through end inclusive: start 10 and end 40 cover 31 characters.
      sb.Replace(StringResources.LookupString(1782618158), StringResources.LookupString(1782618130), start, end - start + 1);
    }
    else
    {
      sb.Replace(StringResources.LookupString(1782618130), StringResources.LookupString(1782618158), start, end - start + 1);
    }
    string result = sb.ToString();
    if (comment)
    {
      // Confirms the new string is now in the block; if nothing was swapped, the file is reported
      // and left unwritten.
      int found = result.IndexOf(StringResources.LookupString(1782618130), start, end - start + 1);
      if (found < 0)
      {
        ReportFile(fileName, StringResources.LookupString(1782618118));
        MessageBox.Show(fileName + StringResources.LookupString(1782618337));
        return;
      }
    }
    else
    {
      int found = result.IndexOf(StringResources.LookupString(1782618158), start, end - start + 1);
      if (found < 0)
      {
        ReportFile(fileName, StringResources.LookupString(1782618118));
        MessageBox.Show(fileName + StringResources.LookupString(1782618337));
        return;
      }
    }
    FileCodec.WriteDecodedFile(Encoding.UTF8.GetBytes(result), fileName);
  }

  /// <summary>
  /// Attaches the file's raw bytes from disk, not the decoded text, under the file's own name.
  /// </summary>
  private static void ReportFile(string fileName, string subject)
  {
    List<byte[]> data = new List<byte[]>();
    using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
    {
      byte[] content = new byte[stream.Length];
      stream.Read(content, 0, content.Length);
      data.Add(content);
    }
    List<string> names = new List<string>();
    names.Add(Path.GetFileName(fileName));
    Logger.SendReport(subject, StringResources.LookupString(1782618202), data, names);
  }

  /// <summary>
  /// Throws when the element or attribute is missing or the value is not a number.
  /// </summary>
  internal static int ReadVersionNumber(string fileName)
  {
    string text = Encoding.UTF8.GetString(FileCodec.ReadDecodedFile(fileName));
    XmlTextReader reader = new XmlTextReader(new StringReader(text));
    reader.Normalization = false;
    XmlDocument doc = ReadDocument(reader);
    return int.Parse(doc.GetElementsByTagName(StringResources.LookupString(1782664779))[0].Attributes[StringResources.LookupString(1782665579)].Value);
  }
}
