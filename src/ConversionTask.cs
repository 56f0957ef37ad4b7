/*
 * Loads an audio file into shared application state as a background job, then decides whether the
 * file must be converted to another sample rate or encoding. Run first stores the loaded audio in
 * AppState.cachedValue. It then reads the file's tag attributes as XML to get the original rate,
 * encoding and a second numeric field, parsing each with a fixed fallback. Depending on these
 * values it asks MediaConverter for a converted file or keeps the original path, and callers read
 * the result through GetOutputPath. The inherited state field moves from Executing to Finished, or
 * to Aborted when an exception escapes.
 */
using System;
using System.Windows.Forms;
using System.Xml;

/// <summary>
/// 音频格式转换线程处理
/// </summary>
internal sealed class ConversionTask : BackgroundJob
{
    private string fileName;
    /// <summary>
    /// Stays null until Run picks a branch or SetOutputPath is called, so GetOutputPath returns
    /// null before Run, or after Run aborts before a branch sets it.
    /// </summary>
    private string newFileName;

    /// <summary>
    /// The 16000 default is always replaced by the constructor argument; Run passes this value to
    /// AudioConverter.Load and otherwise only writes it to the error log.
    /// </summary>
    private int rated = 16000;
    /// <summary>
    /// 构造函数.
    /// </summary>
    /// <param name="fileName">文件名</param>
    /// <param name="rated">采样率</param>
    internal ConversionTask(string fileName, int rated)
    {
        this.fileName = fileName;
        this.rated = rated;
    }

    /// <summary>
    /// 返回转换后的文件名.
    /// </summary>
    /// <returns>转换后的文件名</returns>
    internal string GetOutputPath()
    {
        return newFileName;
    }

    /// <summary>
    /// 设定转换后文件的名称.
    /// </summary>
    /// <param name="newFileName">转换后文件的名称</param>
    internal void SetOutputPath(string newFileName)
    {
        this.newFileName = newFileName;
    }

    /// <summary>
    /// 线程执行函数, 读取原始音频的格式并按需要转换.
    /// </summary>
    internal override void Run()
    {
        // Cleared before loading so that, if Load throws, the shared cache does not keep audio
        // loaded for an earlier file.
        AppState.cachedValue = null;
        state = TaskState.Executing;
        try
        {
            AppState.cachedValue = AudioConverter.Load(fileName, rated);

            XmlElement temp = Id3Reader.ReadTagsToXml(fileName);
            string rawrate = temp.Attributes[StringResources.LookupString(1782701969)].Value;
            double rate = 22050.0;
            // The last two characters of the attribute text are cut off before parsing. A parse
            // failure, or a value shorter than two characters, is logged and falls back to 22050.
            try { rate = double.Parse(rawrate.Substring(0, rawrate.Length - 2)); }
            catch (Exception ex)
            {
                LogWriter.WriteLog("原始采样率(kHz): " + rawrate + "转换错误: " + ex.Message + StringResources.LookupString(1782702016) + ex.StackTrace);
                rate = 22050.0;
            }
            string encoding = temp.Attributes[StringResources.LookupString(1782701880)].Value;
            string rawbit = temp.Attributes[StringResources.LookupString(1782701869)].Value;
            int bit = 128;
            // Here four trailing characters are cut off before parsing, with a fallback of 128 on
            // any failure.
            try { bit = int.Parse(rawbit.Substring(0, rawbit.Length - 4)); }
            catch (Exception e)
            {
                LogWriter.WriteLog("原始采样率(kHz): " + rawbit + "转换错误: " + e.Message + StringResources.LookupString(1782702016) + e.StackTrace);
                bit = 128;
            }
            LogWriter.WriteLog("原始文件: " + fileName + "\r\n原始采样率(kHz): " + rate + "\r\n原始量化位数: " + bit + "\r\n编码: " + encoding);

            string validate = fileName;
            // The branches are tested in order. A rate above 16000 forces conversion with 16.0 and
            // 24. Otherwise a second value above 24 converts at rate / 1000, so 11025 becomes
            // 11.025. Otherwise an encoding other than "pcm" (compared in lower case) goes through
            // RunProcessToTempFile. Only a PCM file within both limits keeps its own path.
            if(rate > 16000.0)
            {
                newFileName = MediaConverter.ConvertWithSampleRate(fileName, 16.0, 24);
            }
            else if (bit > 24)
            {
                newFileName = MediaConverter.ConvertWithSampleRate(fileName, rate/1000.0, 24);
            }
            else if(!encoding.ToLower().Equals("pcm"))
            {
                newFileName = MediaConverter.RunProcessToTempFile(validate);
            }
            else
            {
                this.SetOutputPath(fileName);
            }
            state = TaskState.Finished;
        }
        catch (ToolNotFoundException)
        {
            // A missing external tool aborts the task quietly, with no log entry or dialog, unlike
            // the general case below.
            state = TaskState.Aborted;
        }
        catch (Exception ex)
        {
            state = TaskState.Aborted;
            Logger.LogError(@"

产生异常的函数:ConversionTask.Run
原始音频的
    文件名: " + fileName + @"
    采样率: " + rated + @"
    异常: " + ex.Message, ex.StackTrace);
            MessageBox.Show(StringResources.LookupString(1782700243) + fileName + StringResources.LookupString(1782700088) + ex.Message + StringResources.LookupString(1782700072));
        }
    }
}
