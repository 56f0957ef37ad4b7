/*
 * Holds a list of numbered time ranges over a recording, read from and written to a line-based
 * UTF-8 file. Load checks a header line and a notes line and then reads range lines until one is
 * malformed. FillGaps and SplitRange produce new ranges for the uncovered parts of the recording
 * and share the numberOfTracks counter, which hands out fresh ids. Save writes the author, length,
 * notes and every range back to the file path.
 */
using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Разметка звуковой записи на временные интервалы, хранимая в файле.
/// </summary>
internal sealed class SegmentFile {
  #region Члены-данные

  private string filePath;
  /// <summary>
  /// Recording length; positions run from 0 to this value minus 1, which IsContiguous and FillGaps
  /// treat as the last position.
  /// </summary>
  private int lengthMillSecInit = -1;
  /// <summary>
  /// Next id to assign; FillGaps raises it above every existing id, and each new range takes the
  /// current value and then increments it.
  /// </summary>
  private int numberOfTracks;
  private string authorInit;
  private string notesInit;
  /// <summary>
  /// Number of pieces SplitRange aims for and the limit FillGaps trims its result to; it defaults
  /// to 2.
  /// </summary>
  private int numTracksInit = 2;

  private List<ByteRange> slicesInit;

  #endregion
  #region Конструкторы

  /// <summary>
  /// The numberOfTracks parameter sets numTracksInit, not the id counter. Null notes are replaced
  /// by the placeholder string, while empty notes are kept.
  /// </summary>
  internal SegmentFile(int    lengthMillSec, 
                   string author, 
                   string filePath, 
                   int    numberOfTracks, 
                   string notes)
  {
    this.filePath       = filePath;
    lengthMillSecInit = lengthMillSec;
    authorInit        = author;
    numTracksInit     = numberOfTracks;

    slicesInit       = new List<ByteRange>();

    notesInit        = notes;
    if(notesInit==null)
    {
      notesInit        = StringResources.LookupString(1782620934);
    }
    
  }

  #endregion
  #region Static methods

  /// <summary>
  /// Получение разметки из файла с именем, которое передается в
  /// параметре метода
  /// </summary>
  /// <param name="fileName">полное имя файла.</param>
  /// <returns>Экземпляр класса, описывающего разметку либо null,
  /// если не удалось считать файл.</returns>
  internal static SegmentFile Load(string fileName)
  {
    List<ByteRange> segmList = new List<ByteRange>(5);
    // Every loaded instance gets 2 as its piece count.
    int segmentCount = 2;
    try
    {
      // Returns null for a missing file or a file whose protected read yields no content.
      if (!System.IO.File.Exists(fileName)) return null;
      byte[] fileContent = FileIo.ReadProtectedFile(fileName);
      if (fileContent == null) return null;
      string jstContent_str = Encoding.UTF8.GetString(fileContent);
      System.IO.StringReader str_reader = new System.IO.StringReader(jstContent_str);

      string downloadedDoc = fileName;

      char[] fieldDelim = StringResources.LookupString(1782698645).ToCharArray();

      // Header fields: 0 is a fixed marker, 1 the speaker, 2 the length and 3 a fixed terminator;
      // any mismatch returns null.
      String[] fieldValues = str_reader.ReadLine().Split(fieldDelim);
      if(fieldValues.Length < 4 || 
        !fieldValues[3].Equals(StringResources.LookupString(1782621042)) || 
         !fieldValues[0].Equals(StringResources.LookupString(1782661734)))
      {
              return null;
      }

      string speaker    = fieldValues[1];
      int lengthMillSec = int.Parse(fieldValues[2]);
           
      // Second line fields: 0 a fixed marker, 1 the notes and 2 the terminator.
      fieldValues = str_reader.ReadLine().Split(fieldDelim);
        
      if(fieldValues.Length < 3 || 
        !fieldValues[2].Equals(StringResources.LookupString(1782621042)) || 
         !fieldValues[0].Equals(StringResources.LookupString(1782665735)))
      {
              return null;
      }

      string notes;

      notes    = fieldValues[1];
      // The placeholder written by Save for empty notes is turned back into an empty string.
      if(notes.Equals(StringResources.LookupString(1782620934)))    notes = string.Empty;

      ByteRange jstSegm;
      string segm_str;
      // Range fields are 1 id, 2 start and 3 end. The first malformed line stops reading and later
      // lines are ignored, while ranges that fail IsValid are dropped silently.
      while(str_reader.Peek() >= 0)
      {
        segm_str = str_reader.ReadLine();
        fieldValues = segm_str.Split(fieldDelim);
        if(fieldValues.Length < 5 || 
           !fieldValues[4].Equals(StringResources.LookupString(1782621042)) || 
           !fieldValues[0].Equals(StringResources.LookupString(1782621036)))
             break;
                     
        int value    = int.Parse(fieldValues[1]);
        int value1   = int.Parse(fieldValues[2]);
        int value2   = int.Parse(fieldValues[3]);
                       
        jstSegm = new ByteRange(value1, value2, value);
        if(jstSegm.IsValid())
        {
          segmList.Add(jstSegm);
        }
      }

      SegmentFile segmentFile = new SegmentFile(lengthMillSec, speaker, downloadedDoc, segmentCount, notes);

      segmentFile.slicesInit  = segmList;

      return segmentFile;
    }
    catch(Exception e)
    {
      // Any parse failure, such as a non-numeric field or a missing line, is logged and yields
      // null.
      Logger.LogError(StringResources.LookupString(1782701141), e);
      return null;        
    }
  }


  #endregion
  #region Методы - члены

  internal void CheckRanges()
  {
  }


  internal List<ByteRange> GetRanges()
  {
    return slicesInit;
  }

  /// <summary>
  /// Stores the caller's list itself, so later changes the caller makes to it are visible here.
  /// </summary>
  internal void SetRanges(List<ByteRange> slices)
  {
    slicesInit = slices;
  }

  /// <summary>
  /// True when the ranges start at 0, end at the last position and leave no hole between
  /// neighbours; overlaps pass. It assumes the list is already sorted.
  /// </summary>
  internal bool IsContiguous()
  {
    if(slicesInit == null)            return false;
    if(slicesInit.Count == 0)         return false;
    if(slicesInit[0].GetStart() != 0)          return false;
    if(slicesInit[slicesInit.Count-1].GetEnd() != (lengthMillSecInit-1)) return false;

    if(slicesInit.Count>1)
    {
      for(int i=1; i< slicesInit.Count; i++)
      {
        if(slicesInit[i].GetStart() > (slicesInit[i-1].GetEnd()+1)) return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Функция создает интервалы непокрытого разметкой звука записи, удовлетворяющие 
  /// условию ограничения максимальной длительности.
  /// </summary>
  /// <returns>Массив свободных временных интервалов записи.</returns>
  internal List<ByteRange> FillGaps()
  {
    // With no ranges, the whole recording is split into pieces.
    if(slicesInit.Count == 0) 
    {
      return SplitRange(0, lengthMillSecInit-1);
    }
    
    //Сортируем массив интервалов
    if(slicesInit.Count>0) 
    {
      // Sorting reorders the stored list itself, using ByteRange's own ordering.
      slicesInit.Sort();
      CheckRanges();        
    }

    //Вычислим номер, следующий за максимальным идентификатором среди сегментов
    ByteRange[] slices  = slicesInit.ToArray();
    int num_free;
    for(num_free=0; num_free<slices.Length; num_free++)
    {
      if(numberOfTracks<=slices[num_free].GetIndex()) 
      {
        numberOfTracks = slices[num_free].GetIndex() + 1;
      }
    }

    List<ByteRange> slices_out = new List<ByteRange>(3);
          
    int J=slices.Length-1;
          
    // Если первый сегмент 
    // не начинается с позиции 0
    if(slices[0].GetStart()!=0)
    {
      ByteRange free_slice = new ByteRange(0, slices[0].GetStart()-1, numberOfTracks);
      slices_out.Add(free_slice);
      numberOfTracks++;
    }
    
    // Если последний сегмент
    // не заканчивается в последней позиции записи
    if(slices[J].GetEnd()!=(lengthMillSecInit-1))
    {
      ByteRange free_slice = new ByteRange(slices[J].GetEnd()+1, lengthMillSecInit-1, numberOfTracks);
      slices_out.Add(free_slice);
      numberOfTracks++;
    }

    for(int j=1; j<slices.Length; j++)
    {
      // A difference of exactly 1 means the ranges touch, so only larger differences form a gap.
      if((slices[j].GetStart()-slices[j-1].GetEnd())>1)
      {
        ByteRange free_slice = new ByteRange(slices[j-1].GetEnd()+1, slices[j].GetStart()-1, numberOfTracks);
        slices_out.Add(free_slice);
        numberOfTracks++;
      }
    }

          
    //Вычислим число интервалов
    int NI = slices_out.Count;

    //Единственный длинный интервал делим на части
    if(NI==1)
    {
      ByteRange tempSegm  = slices_out[0];
      int time_len = tempSegm.GetLength();
      if(time_len>512*1000)
      {
        return SplitRange(tempSegm.GetStart(), tempSegm.GetEnd());
      }
    }

    //Здесь мы производим усечение лишних временных интервалов
    if(slices_out.Count>numTracksInit)
    {
      for(int k = slices_out.Count-1; k > numTracksInit; k--)
      {
        slices_out.RemoveAt(k);
      }
    }
    return slices_out;
  }

  internal string GetFilePath()
  {
    return filePath;
  }

  /// <summary>
  /// Функция делит заданный интервал звука на фрагменты равной длины.
  /// </summary>
  /// <param name="startMill">Начальная позиция в миллисекундах.</param>
  /// <param name="finishMill">Конечная позиция в миллисекундах.</param>
  internal List<ByteRange> SplitRange(int startMill, int finishMill) 
  {
    // Start must not exceed finish; an equal pair yields a single one-position piece.
    if(startMill > finishMill)    throw new ArgumentException(StringResources.LookupString(1782621017) + finishMill + StringResources.LookupString(1782621010) + startMill + StringResources.LookupString(1782697936));
    List<ByteRange> slices_out = new List<ByteRange>(numTracksInit);
    // Adding 1 to the integer quotient makes the pieces long enough that at most numTracksInit are
    // needed. Example: 0 to 599999 with 2 pieces gives a length of 300001, so the pieces are
    // 0-300000 and 300001-599999.
    int pieceLen = (finishMill-startMill+1)/numTracksInit + 1;
    
    int st = startMill;
    
    while(true)
    {
      int fin = st + pieceLen - 1;
      if(st>finishMill) break;
      if(fin>finishMill) 
      {
        fin = finishMill;
        ByteRange segm = new ByteRange(st, fin, numberOfTracks);
        numberOfTracks++;
        slices_out.Add(segm);
        break;
      }
      else
      {
        ByteRange segm = new ByteRange(st, fin, numberOfTracks);
        numberOfTracks++;
        slices_out.Add(segm);
        st = fin + 1;
      }
    }

    //Слишком короткий последний сегмент присоединяем к предыдущему
    ByteRange last_segm = slices_out[slices_out.Count-1];
  
    // A last piece shorter than 101200 is merged into the previous one by extending that piece's
    // end; its id has already been consumed from the counter.
    if(last_segm.GetLength()<101200 && slices_out.Count>1)
    { 
      ByteRange prev_segm = slices_out[slices_out.Count-2];
      prev_segm.SetEnd(last_segm.GetEnd());
      slices_out.RemoveAt(slices_out.Count-1);
    }
    return slices_out;
  }

  internal string GetName()
  {
    return authorInit;
  }

  internal string GetLabel()
  {
    return notesInit;
  }

  /// <summary>
  /// Записывает разметку в файл.
  /// </summary>
  internal void Save()
  {
    // Writes the author and length line, the notes line with the placeholder for empty notes, and
    // one line per range in the id, start, end order that Load reads.
    StringBuilder content = new StringBuilder(100);
    string fieldDelim = StringResources.LookupString(1782698645);
    string lineEnd = StringResources.LookupString(1782620842);

    content.Append(StringResources.LookupString(1782620849) + authorInit + fieldDelim + lengthMillSecInit + lineEnd);
    content.Append(StringResources.LookupString(1782620838));
    if(notesInit == null || notesInit.Length == 0)
    {
      content.Append(StringResources.LookupString(1782620934));
    }
    else
    {
      content.Append(notesInit);
    }
    content.Append(lineEnd);

    ByteRange[] slices = slicesInit.ToArray();
    for(int i=0; i<slices.Length; i++)
    {
      content.Append(StringResources.LookupString(1782620818) + slices[i].GetIndex() + fieldDelim + slices[i].GetStart() + fieldDelim + slices[i].GetEnd() + lineEnd);
    }
    FileIo.WriteProtectedFile(Encoding.UTF8.GetBytes(content.ToString()), filePath);
  }

  #endregion
}
