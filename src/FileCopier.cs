using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

/// <summary>
/// File and machine helpers: copying, the size ratio of a version, the machine's serial number,
/// a free port and readable sizes.
/// </summary>
internal static class FileCopier
{
    /// <summary>
    /// Copies a file; false, with the failure logged, when it cannot.
    /// </summary>
    internal static bool CopyFile(string source, string target, bool overwrite)
    {
        try
        {
            File.Copy(source, target, overwrite);
            return true;
        }
        catch (Exception e)
        {
            Logger.LogError(source + " -> " + target, e);
            return false;
        }
    }

    /// <summary>
    /// The share of the newest version node in the size of all of them; 1 when there are none.
    /// </summary>
    internal static float ComputeSizeRatio(List<XmlElement> versions)
    {
        if (versions == null || versions.Count == 0)
            return 1f;
        return (float)versions[versions.Count - 1].OuterXml.Length / versions.Sum(version => version.OuterXml.Length);
    }

    /// <summary>
    /// The size of version nodes together: the characters of their XML; 0 when there are none.
    /// </summary>
    internal static float GetTotalSize(List<XmlElement> versions)
    {
        return versions == null ? 0f : versions.Sum(version => version.OuterXml.Length);
    }

    /// <summary>
    /// A file's score from its version nodes: the size ratio that the client sends with a version
    /// it uploads, against which the server's score for that version is compared.
    /// </summary>
    internal static float getScore(List<XmlElement> versions)
    {
        return ComputeSizeRatio(versions);
    }

    /// <summary>
    /// A number that names this machine.
    /// </summary>
    internal static string GetSerialNumber()
    {
        return HashHelper.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
    }

    internal static int FindFreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    internal static string FormatSize(ulong bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        double size = bytes;
        int unit = 0;
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return size.ToString(unit == 0 ? "0" : "0.0") + " " + units[unit];
    }
}
