/*
 * Holds static state shared across the whole application: source details, selection and counters,
 * version XML elements, web session values, job lists, settings and file locations. The static
 * constructor sets the defaults and fixed paths. ResetState clears the source and selection fields
 * and gives versionNodes a fresh empty list, which FindParentVersion needs for any id other than
 * 1. Both lookup methods return the integer in one looked-up attribute of the element whose other
 * looked-up attribute parses to the given id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Net;
using System.Threading;

internal sealed class AppState {

#region Fields 
   internal static string sourceName;
   internal static string sourceUrl;
   internal static string sourceReferer;
   internal static string sourceOrigin;
   internal static string sourceHash;
   internal static object cachedValue;
   internal static int selectedIndex;
   internal static string selectedValue;
   internal static int zeroIndex;
   internal static int pendingCount;
   internal static int versionStep;
   internal static int baseVersion;
   internal static string rootName;
   internal static System.Collections.Generic.List<System.Xml.XmlElement> versionNodes;
   internal static string[] versionNames;
   internal static CookieContainer cookieJar;
   internal static string userAgent;
   internal static bool isLoggedIn;
   internal static object sessionData;
   internal static int currentVersion;
   internal static List<ComboItem> pendingItems;
   internal static List<ComboItem> completedItems;
   internal static List<ComboItem> failedItems;
   internal static List<ComboItem> skippedItems;
   internal static System.Collections.Generic.Dictionary<int, DateTime> versionDates;
   internal static string appDataDirectory;
   internal static string dataFolderName;
   internal static string logFileName;
   internal static AppSettings settings;
   internal static System.Collections.Generic.Dictionary<string, string> replacementTable;
   internal static System.Collections.Generic.List<Job> pendingTasks;
   internal static System.Collections.Generic.List<DownloadItem> queuedJobs;
   internal static System.Threading.Thread worker;
#endregion Fields 

#region Constructors 

   static AppState() {
      sourceReferer = string.Empty;
      sourceOrigin = string.Empty;
      sourceHash = string.Empty;
      selectedIndex = -1;
      selectedValue = string.Empty;
      zeroIndex = 0;
      pendingCount = 0;
      versionStep = 1;
      baseVersion = 0;
      isLoggedIn = false;
      sessionData = null;
      currentVersion = 1;
      pendingItems = null;
      completedItems = null;
      failedItems = null;
      skippedItems = null;
      versionDates = new System.Collections.Generic.Dictionary<int, DateTime>();
      // Drops the last folder of the per-user application data path and adds a fixed subfolder, so
      // the path ends with a backslash ready for file names.
      appDataDirectory = Path.GetDirectoryName(Application.LocalUserAppDataPath)+"\\Quran Recitation\\";
      dataFolderName = "Quran Texts\\";
      logFileName = "avQuran.txt";
      settings = new AppSettings();
      replacementTable = new Dictionary<string,string>();
      pendingTasks = new List<Job>();

      // Dictionary.Add throws on a repeated key, so each entry must use a new key.
      replacementTable.Add("Abd_alBasit_Abd_us-Samad_104", "Abdulbasit Murattal 104");
      replacementTable.Add("Abd_alBasit_Abd_us-Samad_170", "Abdulbasit Murattal 104");
   }

#endregion Constructors 

#region Methods 

   /// <summary>
   /// Returns 0 for id 1 and -1 when no element matches. int.Parse throws if an attribute is not an
   /// integer.
   /// </summary>
   internal static int FindParentVersion(int ayaID) {
      if (ayaID == 1)
         return 0;
      foreach (System.Xml.XmlElement element in versionNodes) {
         int id = int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value);
         if (id == ayaID) {
            int chapID = int.Parse(element.Attributes[StringResources.LookupString(1782663675)].Value);
            return chapID;
         }
      }

      return -1;
   }

   /// <summary>
   /// Only source, selection, counter and version fields are reset. Cookies, login state, item
   /// lists, settings and queued tasks keep their values.
   /// </summary>
   internal static void ResetState() {
      sourceName = string.Empty;
      sourceUrl = string.Empty;
      sourceReferer = string.Empty;
      sourceOrigin = string.Empty;
      cachedValue = null;
      sourceHash = string.Empty;
      rootName = string.Empty;
      cachedValue = null;
      selectedIndex = -1;
      selectedValue = string.Empty;
      zeroIndex = 0;
      pendingCount = 0;
      versionStep = 1;
      baseVersion = 0;
      versionNodes = new System.Collections.Generic.List<System.Xml.XmlElement>();
      versionNames = null;
      rootName = null;
   }

   /// <summary>
   /// Unlike FindParentVersion, this returns 0 when versionNodes is null and throws instead of
   /// returning -1 when no element matches.
   /// </summary>
   internal static int RequireParentVersion(int ayaID) {
      if (versionNodes == null)
         return 0;
      if (ayaID == 1)
         return 0;
      foreach (System.Xml.XmlElement element in versionNodes) {
         int id = int.Parse(element.Attributes[StringResources.LookupString(1782687552)].Value);
         if (id == ayaID) {
            int chapID = int.Parse(element.Attributes[StringResources.LookupString(1782663675)].Value);
            return chapID;
         }
      }
      throw new ArgumentException("The id "+ayaID+" is not valid.");
   }
#endregion Methods 
}
