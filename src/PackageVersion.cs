/*
 * Models package file names made of a base name, a major number and a minor number between
 * looked-up separator strings, followed by a suffix. Parse splits such a name into a
 * PackageVersion. IsNewerThan compares two versions. ToKey rebuilds the name's tail for matching.
 * RemoveOlderVersions combines these: it parses the given file, finds its siblings in the storage
 * folder and moves strictly older ones into the app data folder before revalidating the file.
 */
using System;
using System.IO;
using System.Text;

internal sealed class PackageVersion
{
    private string name;
    private int major;
    private int minor;

    /// <summary>
    /// Cached result of ToKey. It is built on first use and never reset, which holds because name,
    /// major and minor are only set in the constructor.
    /// </summary>
    private string key;

    internal PackageVersion(string filename, int major, int minor)
    {
        name = filename;
        this.major = major;
        this.minor = minor;
    }

    internal string GetName()
    {
        return name;
    }
    internal int GetMajor()
    {
        return major;
    }
    internal int GetMinor()
    {
        return minor;
    }

    /// <summary>
    /// Builds name, separator, major, separator, minor and trailing suffix. For major 2 and minor
    /// 5, the numbers appear as "2" and "5" between the looked-up separators.
    /// </summary>
    internal string ToKey()
    {
        if (key == null)
        {
            StringBuilder sb = new StringBuilder(30).Append(name).Append(StringResources.LookupString(1782647210)).Append(major);
            sb.Append(StringResources.LookupString(1782709640)).Append(minor).Append(StringResources.LookupString(1782700739));

            key = sb.ToString();
            return key;
        }
        else
            return key;
    }

    /// <summary>
    /// Strictly newer only: 3.0 against 2.9 is true on the major number, 2.1 against 2.3 is false,
    /// and equal versions return false.
    /// </summary>
    internal bool IsNewerThan(PackageVersion other)
    {
        if (major > other.major)
            return true;

        if (major == other.major)
        {
            if (minor > other.minor)
                return true;

            if (minor == other.minor)
                return false;
        }
        return false;
    }

    /// <summary>
    /// Any failure is rethrown as PackageFormatException carrying the original message, so callers
    /// only need to catch that one type. This includes a null input, a missing part, or a number
    /// that does not parse or overflows.
    /// </summary>
    internal static PackageVersion Parse(string version)
    {
        try
        {
            // Only the input is uppercased before the suffix test, so case differences in the file
            // name are ignored.
            if (!version.ToUpper().EndsWith(StringResources.LookupString(1782653260)))
                throw new PackageFormatException(StringResources.LookupString(1782653113));

            // The first occurrence of the separator ends the base name, so a base name containing
            // that separator is cut short there.
            int nIndexDot = version.IndexOf(StringResources.LookupString(1782647210));

            if (nIndexDot < 0)
                throw new PackageFormatException(StringResources.LookupString(1782653082));

            string fileName = version.Substring(0, nIndexDot);

            // Takes the text between the separator and the last four characters, which this code
            // treats as the suffix, and splits it on the characters of the second separator
            // string.
            string[] verNums = version.Substring(nIndexDot + StringResources.LookupString(1782647210).Length, version.Length - (nIndexDot + StringResources.LookupString(1782647210).Length) - 4).Split(StringResources.LookupString(1782709640).ToCharArray());

            // Exactly two numeric parts are required; a name with one or three parts is rejected.
            if (verNums.Length != 2)
                throw new PackageFormatException(StringResources.LookupString(1782653056));

            int major = Int32.Parse(verNums[0]);
            int minor = Int32.Parse(verNums[1]);

            return new PackageVersion(fileName, major, minor);
        }
        catch (Exception e)
        {
            throw new PackageFormatException(e.Message);
        }
    }

    /// <summary>
    /// Applies the same first-separator rule as Parse, but checks neither the suffix nor the
    /// numbers.
    /// </summary>
    internal static string GetBaseName(string version)
    {
        int nIndexDot = version.IndexOf(StringResources.LookupString(1782647210));
        if (nIndexDot < 0)
            throw new PackageFormatException(StringResources.LookupString(1782653082));

        return version.Substring(0, nIndexDot);
    }

    /// <summary>
    /// Requires macroName to lie inside the storage folder and mainForm to be non-null. Files that
    /// fail to parse are logged and skipped. Newer or equal versions are logged and left in place.
    /// </summary>
    internal static void RemoveOlderVersions(string macroName, MainForm mainForm)
    {
        // A case-insensitive prefix test on the full path.
        if (!macroName.ToLower().StartsWith(AppState.settings.storageFolder.ToLower()))
            throw new ApplicationException(StringResources.LookupString(1782653157) + AppState.settings.storageFolder + StringResources.LookupString(1782653130));

        if (mainForm == null)
            throw new ArgumentNullException(StringResources.LookupString(1782652989));

        PackageVersion verToBackup = Parse(macroName);
        // Lists files in the storage folder whose names start with the base name followed by the
        // looked-up pattern.
        string[] filesMatchingNamePattern = Directory.GetFiles(AppState.settings.storageFolder, Path.GetFileName(verToBackup.GetName()) + StringResources.LookupString(1782644885));

        // A single match can only be the file itself, so the loop is skipped.
        if (filesMatchingNamePattern.Length > 1)
        {
            foreach (string us in filesMatchingNamePattern)
            {
                // Skips the file being kept by comparing the tail of each path with this version's
                // key.
                if (!us.EndsWith(verToBackup.ToKey()))
                {
                    PackageVersion newVer = null;
                    try
                    {
                        newVer = Parse(us);
                    }
                    catch (PackageFormatException ex)
                    {
                        Logger.Log(StringResources.LookupString(1782644864), StringResources.LookupString(1782668518) + ex.Message +
                            StringResources.LookupString(1782701049) + ex.StackTrace);
                        continue;
                    }

                    if (verToBackup.IsNewerThan(newVer))
                    {
                        string renamedStr = AppState.appDataDirectory + StringResources.LookupString(1782701590) + Path.GetFileName(us);

                        // When a copy with the same name already sits in the backup location, the
                        // older file is deleted instead, so File.Move never meets an existing
                        // target.
                        if (File.Exists(renamedStr))
                            File.Delete(us);
                        else
                            File.Move(us, renamedStr);
                    }
                    else
                        LogWriter.WriteLog(macroName + StringResources.LookupString(1782652961) + us);
                }
            }
        }
        // Runs whether or not any file was moved.
        mainForm.GetScorePanel().ValidateFile(macroName, true, true);
    }
}
