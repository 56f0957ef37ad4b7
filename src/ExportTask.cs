/*
 * Saves an annotation document as either a full base version or a difference patch against an
 * earlier version, writes the result to a file in the storage folder, and then uploads it to web
 * services. Run first validates the document's links and aborts if the validators report anything.
 * It then builds the annotation XML, diffs it when the version number exceeds 1, and streams a
 * header plus content into an in-memory UTF-8 buffer. Saving a base version also refreshes the
 * shared AppState values that later saves reuse: the stored version lines, the source hash, the
 * source referer and the file id. After the file is written, an autosave stops there; otherwise
 * the file is uploaded and its patch node is sent separately by UploadJst.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Text;
using System.Web.Services.Protocols;

/// <summary>
/// Класс, управляющий поведением потока, сохраняющего аннотацию 
/// (базовую или новую версию) и передающего ее сетевой службе.
/// </summary>
internal sealed class ExportTask : BackgroundJob
{
  #region Члены-данные

  /// <summary>
  /// Document whose lines are validated and serialized into the annotation, and whose
  /// EstimateWordsPerMinute value is passed to the upload.
  /// </summary>
  private LyricsDocument   reduceReport;
  /// <summary>
  /// Version being saved: 1 writes the whole annotation as the base, and any larger value writes a
  /// diff patch.
  /// </summary>
  private int              numbVersion;
  /// <summary>
  /// Version that the patch is diffed against; it is also recorded on the patch as an attribute.
  /// </summary>
  private int              ver_num;
  private string           verName;

  /// <summary>
  /// When true, Run ends as Completed right after writing the file and skips both uploads.
  /// </summary>
  private bool             fl_autosave;

  /// <summary>
  /// Output file path; it stays null until Run reaches the path step just before the file is
  /// written.
  /// </summary>
  private string jstUrl_;
  /// <summary>
  /// When true, messages and errors are queued as jobs in AppState.pendingTasks instead of being
  /// shown as modal boxes.
  /// </summary>
  private bool queueMessages;

  #endregion
  #region Конструкторы

  /// <summary>
  /// Конструктор класса для сохранения аннотации
  /// </summary>
  internal ExportTask(LyricsDocument reduce_report,
                     int            number, 
                     int            ver_number, 
                     string         ver_Name, 
                     bool           fl_stat,
                     bool           queueMessages)
  {
      this.reduceReport         = reduce_report;

      this.numbVersion              = number;
      this.ver_num                  = ver_number;
      this.verName                  = ver_Name;
      this.fl_autosave              = fl_stat;

      this.queueMessages            = queueMessages;
  }

  #endregion
  #region Свойства

  /// <summary>
  /// Returns the autosave flag given to the constructor.
  /// </summary>
  internal bool ShouldShowOnComplete()
  {
    return fl_autosave;
  }

  /// <summary>
  /// Valid only after Run has computed the path; before that it returns null.
  /// </summary>
  internal string GetOutputPath()
  {
    return jstUrl_;
  }

  #endregion
  #region Сообщения

  /// <summary>
  /// Either shows the text in a modal box or, when queued, adds it as a Job tied to the current
  /// source file.
  /// </summary>
  internal static void ShowMessage(string message, bool queue)
  {
    if (!queue)
    {
      MessageBox.Show(message);
      return;
    }
    AppState.pendingTasks.Add(new Job(AppState.sourceOrigin, message, string.Empty, 2));
  }

  /// <summary>
  /// The modal form shows only the exception message between two resource strings, while the queued
  /// form also carries the stack trace.
  /// </summary>
  internal static void ShowError(Exception e, bool queue)
  {
    if (!queue)
    {
      MessageBox.Show(StringResources.LookupString(1782602032) + e.Message + StringResources.LookupString(1782602105));
      return;
    }
    AppState.pendingTasks.Add(new Job(AppState.sourceOrigin, e.Message + StringResources.LookupString(1782702016) + e.StackTrace, string.Empty, 2));
  }

  #endregion
  #region BackgroundJob

  /// <summary>
  /// Тело потока, которое сохраняет разметку в соответствии с параметрами,
  /// выбранными пользователем, и передает ее сетевой службе
  /// </summary>
  internal override void Run()
  {
    state = TaskState.Running;
    // Stays 1 for a base version; for later versions it is replaced by the total size of the
    // stored version nodes, and it is passed to the upload.
    float result_file_size = 1;

    try
    {
      XmlTextWriter jst_writer = null;
      XmlElement elem     = null;

      // The whole document is buffered in memory, and its bytes reach disk only after the writer
      // is flushed, so a failure partway through writes no file.
      MemoryStream memory_stream = new MemoryStream();

      bool noPatch;
      XmlElement patch;

      try
      {
        // Both validator reports are concatenated; any non-empty text is shown read-only and the
        // run fails before any XML is built or any AppState value is changed.
        string b = LinkValidator.CheckLinks(reduceReport.GetLines());
        b += LinkValidator.BuildErrorReport(reduceReport.GetLines());

        if(b.Length>0)
        {
          TextInputDialog dialog = new TextInputDialog();
          dialog.SetPrompt(StringResources.LookupString(1782602076));
          dialog.SetText(b);
          dialog.SetReadOnly(true);
          dialog.ShowDialog();
          state = TaskState.Failed;
          return;
        }

        // Создаем xml-элемент рабочей области
        XmlDocument wa_document = new XmlDocument();
        // Root of the working-area element, stamped with local and UTC times, the user agent, the
        // saved version, the current application version and a constant value.
        elem = wa_document.CreateElement(StringResources.LookupString(1782664638));

        elem.SetAttribute(StringResources.LookupString(1782648452), StringResources.LookupString(1782648560));
        elem.SetAttribute(StringResources.LookupString(1782648557), DateTime.Now.ToLocalTime().ToLongTimeString());
        elem.SetAttribute(StringResources.LookupString(1782648541), DateTime.Now.ToUniversalTime().ToLongTimeString());
        elem.SetAttribute(StringResources.LookupString(1782685885), AppState.userAgent);
        elem.SetAttribute(StringResources.LookupString(1782687552), numbVersion.ToString());
        elem.SetAttribute(StringResources.LookupString(1782687576), AppState.currentVersion.ToString());
        elem.SetAttribute(StringResources.LookupString(1782687600), StringResources.LookupString(1782701009));

        XmlElement signal_par = wa_document.CreateElement(StringResources.LookupString(1782665814));
        signal_par.SetAttribute(StringResources.LookupString(1782665792), AppState.sourceUrl);
        elem.AppendChild(signal_par);

        XmlElement conds  = wa_document.CreateElement(StringResources.LookupString(1782648513));
        // Each line serializes itself into the same XmlDocument, so the children can be appended
        // directly and keep document order.
        for(int i=0; i<reduceReport.GetLines().Length; i++)
        {
          XmlElement child   = reduceReport.GetLines()[i].ToXmlElement(wa_document);
          conds.AppendChild(child);
        }
        elem.AppendChild(conds);

        noPatch = true;
        patch = null;

        // Для новой версии строим отличия от базовой
        if(numbVersion > 1)
        {
          // Rebuilds the base element for ver_num from the stored version data and diffs the new
          // annotation against it. A null patch, or a patch whose only child has one specific
          // name, is treated as nothing to save and fails the run.
          XmlElement baseElem = PatchXmlCodec.ResolveElementAt(ver_num, AppState.versionNodes, AppState.versionNames);
          patch = PatchXmlCodec.DiffElements(baseElem, elem, wa_document);
          if(patch == null)
          {
            MessageBox.Show(StringResources.LookupString(1782601898));
            state = TaskState.Failed;
            return;
          }
          if(patch.ChildNodes.Count == 1 && patch.ChildNodes[0].Name.Equals(StringResources.LookupString(1782648321)))
          {
            MessageBox.Show(StringResources.LookupString(1782601898));
            state = TaskState.Failed;
            return;
          }
          noPatch = false;
        }

        // UTF8Encoding(false) writes no byte-order mark.
        jst_writer = new XmlTextWriter(memory_stream, new UTF8Encoding(false));
        jst_writer.Formatting = Formatting.Indented;
        jst_writer.WriteStartDocument();

        if(numbVersion==1) // Если сохраняем базовую версию
        {
          // For a base save, the stored version lines are reset from the new element, and later
          // saves rebuild the base from them. The source hash, referer and file id set below are
          // written into the header, so they must be set first; non-base saves reuse the values
          // left by the last base save.
          AppState.versionNames = PatchXmlCodec.SplitToLines(elem);
          try
          {
            AppState.sourceHash = TempFileEncoder.ReadEncodedFileAsBase64(AppState.settings.servers, AppState.sourceOrigin);
          }
          catch(Exception ex)
          {
            Logger.LogError(StringResources.LookupString(1782701141), ex);
            ShowError(ex, queueMessages);
            state = TaskState.Failed;
            return;
          }
          AppState.sourceReferer = HashHelper.ComputeFileHash(AppState.sourceOrigin);
          try
          {
            AudioText.FileService.FileService fileService = new AudioText.FileService.FileService();
            fileService.CookieContainer = AppState.cookieJar;
            // Asks the file web service for a new file id. A SOAP fault is reported as a message
            // and any other exception as an error; both fail the run before the file is written.
            AppState.selectedIndex = fileService.GetNewFileID();
          }
          catch(SoapException ex)
          {
            ShowMessage(StringResources.LookupString(1782601978) + ex.Message + StringResources.LookupString(1782601943), queueMessages);
            state = TaskState.Failed;
            return;
          }
          catch(Exception ex)
          {
            ShowError(ex, queueMessages);
            state = TaskState.Failed;
            return;
          }
        }

        // Header: the root element carries the file id, and its first child carries the source
        // referer, the relative source path and the base64 source content.
        jst_writer.WriteStartElement(StringResources.LookupString(1782664779));
        jst_writer.WriteAttributeString(StringResources.LookupString(1782665579), AppState.selectedIndex.ToString());
        jst_writer.WriteStartElement(StringResources.LookupString(1782695055));
        jst_writer.WriteAttributeString(StringResources.LookupString(1782665735), AppState.sourceReferer);
        // Strips the storage folder prefix and then a leading backslash; for example, folder
        // C:\data and source C:\data\a\b.wav give a\b.wav.
        string relativePath = AppState.sourceOrigin.Substring(AppState.settings.storageFolder.Length);
        if(relativePath[0] == '\\')
        {
          relativePath = relativePath.Substring(1);
        }
        jst_writer.WriteAttributeString(StringResources.LookupString(1782695162), relativePath);
        jst_writer.WriteStartElement(StringResources.LookupString(1782695151));
        jst_writer.WriteString(AppState.sourceHash);
        jst_writer.WriteEndElement();
        jst_writer.WriteEndElement();

        if(numbVersion==1)
        {
          elem.WriteTo(jst_writer);
        }
        else
        {
          // For a non-base save, the base is rebuilt from the stored version lines and written
          // first, followed by every stored patch in list order.
          PatchXmlCodec.ParseJoinedXml(new List<string>(AppState.versionNames)).WriteTo(jst_writer);
          if(!noPatch)
          {
            patch.SetAttribute(StringResources.LookupString(1782687552), numbVersion.ToString());
            patch.SetAttribute(StringResources.LookupString(1782663675), ver_num.ToString());
            patch.SetAttribute(StringResources.LookupString(1782667739), verName);
            patch.SetAttribute(StringResources.LookupString(1782685885), AppState.userAgent);

            // If the last stored patch has the same version number, it is replaced rather than
            // duplicated; for example, with stored versions 2 and 3, saving 3 again replaces the
            // last node, while saving 4 appends.
            if(AppState.versionNodes == null)
            {
              AppState.versionNodes = new List<XmlElement>(3);
            }
            if(AppState.versionNodes.Count == 0)
            {
              AppState.versionNodes.Add(patch);
            }
            else
            {
              // Версия с тем же номером заменяется
              XmlElement lastNode = AppState.versionNodes[AppState.versionNodes.Count - 1];
              if(lastNode.Attributes[StringResources.LookupString(1782687552)].Value.Equals(numbVersion.ToString()))
              {
                AppState.versionNodes[AppState.versionNodes.Count - 1] = patch;
              }
              else
              {
                AppState.versionNodes.Add(patch);
              }
            }
            for(int k=0; k<AppState.versionNodes.Count; k++)
            {
              XmlElement vArr_el = AppState.versionNodes[k];
              vArr_el.WriteTo(jst_writer);
            }
          }
        }
        jst_writer.WriteEndElement();
        jst_writer.WriteEndDocument();
        // Flushing before ToArray ensures that everything buffered by the writer is in the memory
        // stream.
        jst_writer.Flush();

        if(numbVersion != 1)
        {
          result_file_size = FileCopier.GetTotalSize(AppState.versionNodes);
          PackageVersion sourceVersion = PackageVersion.Parse(AppState.sourceName);
          PackageVersion targetVersion = new PackageVersion(sourceVersion.GetName(), AppState.currentVersion, numbVersion);
          // The file name comes from a PackageVersion key built from the parsed source name, the
          // current application version and numbVersion; the base version name below is built from
          // the source file stem and the current version.
          jstUrl_ = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + Path.GetFileName(targetVersion.ToKey());
        }
        else
        {
          jstUrl_ = AppState.settings.storageFolder + StringResources.LookupString(1782700581) + Path.GetFileNameWithoutExtension(AppState.sourceOrigin) + StringResources.LookupString(1782647210) + AppState.currentVersion + StringResources.LookupString(1782647204);
        }

        // The buffered bytes go through FileCodec on their way to disk, and UploadJst reads them
        // back through the matching call.
        FileCodec.WriteDecodedFile(memory_stream.ToArray(), jstUrl_);

        if(fl_autosave)
        {
          state = TaskState.Completed;
          return;
        }
      }
      catch(IOException e)
      {
        Logger.LogError(StringResources.LookupString(1782647187), StringResources.LookupString(1782668518) + e.Message + StringResources.LookupString(1782701049) + e.StackTrace);
        ShowError(e, queueMessages);
        state = TaskState.Failed;
        return;
      }
      catch(Exception e)
      {
        Logger.LogError(StringResources.LookupString(1782701141), e.StackTrace);
        ShowError(e, queueMessages);
        state = TaskState.Failed;
        return;
      }

      bool isBaseVersion = numbVersion == 1;
      // The upload receives the output path, a words-per-minute estimate, several shared AppState
      // values, the computed size, a base-version flag and the message mode.
      if(ServiceHelper.UploadFileToService(jstUrl_, reduceReport.EstimateWordsPerMinute(), AppState.selectedIndex, AppState.zeroIndex, numbVersion, result_file_size, AppState.selectedValue, isBaseVersion, ver_num, AppState.pendingCount, AppState.versionStep, AppState.baseVersion, queueMessages))
      {
        // The patch node is sent only after a successful upload; UploadJst handles its own errors,
        // so the run still ends as Completed.
        UploadJst(jstUrl_, AppState.selectedIndex, numbVersion);
        state = TaskState.Completed;
      }
      else
      {
        state = TaskState.Failed;
      }
    }
    catch (Exception er)
    {
      ShowError(er, queueMessages);
      state = TaskState.Failed;
      Logger.LogError(StringResources.LookupString(1782601776) + numbVersion + StringResources.LookupString(1782601839) + ver_num + StringResources.LookupString(1782601800) + AppState.sourceOrigin + StringResources.LookupString(1782602683) + er.Message, er.StackTrace);
    }
  }

  #endregion
  #region Передача версии

  /// <summary>
  /// Reads back the file just written at jstUrl_, extracts its patch node and sends it to the
  /// version service; path contributes only the file name that is sent.
  /// </summary>
  private void UploadJst(string path, int fileId, int version)
  {
    try
    {
      byte[] content = FileCodec.ReadDecodedFile(jstUrl_);
      string text = Encoding.UTF8.GetString(content);
      XmlTextReader reader = new XmlTextReader(new StringReader(text));
      // Normalization is off so text is read as written, and DTD processing is rejected.
      reader.Normalization = false;
      reader.DtdProcessing = DtdProcessing.Prohibit;
      XmlDocument document = PatchXmlCodec.ReadDocument(reader);

      string[] names = null;
      List<XmlElement> nodes = null;
      // FindPatchNode fills names and nodes through ref, but only the returned node is encoded and
      // sent.
      XmlElement node = (XmlElement)PatchXmlCodec.FindPatchNode(document, ref names, ref nodes);
      byte[] packed = FileCodec.DecodeBytes(Encoding.UTF8.GetBytes(node.OuterXml));

      AudioText.FileVersionService.FileVersionService service = new AudioText.FileVersionService.FileVersionService();
      service.CookieContainer = AppState.cookieJar;
      service.SaveJst(packed, fileId, version, Path.GetFileName(path));
    }
    catch (Exception e)
    {
      // Any failure is shown in a modal box and swallowed, so the caller cannot see it.
      MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace);
    }
  }

  #endregion
}
