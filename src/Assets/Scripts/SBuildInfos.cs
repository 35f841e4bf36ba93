/*
 * Reads and formats build metadata stored in build_infos.txt under the streaming-assets folder.
 * The first line is the version and the second the build number. The third is a key=value flag for
 * unsafe code, and any further lines form a free-text comment. GetDataText writes back the same
 * layout, so IncrementBuild followed by GetDataText yields the next file content.
 */
using System;
using System.IO;
using UnityEngine;

public static class SBuildInfos
{
    static string version = "0.0";
    static int build = 1;
    static string comment = "";
    static bool allowUnsafeCode = false;
    public static bool AllowUnsafeCode { get => allowUnsafeCode; set => allowUnsafeCode = value; }

    public static void IncrementBuild()
    {
        build++;
    }
    public static string GetFilePath()
    {
        string sBuildFilePath = Path.Combine(Application.streamingAssetsPath, "build_infos.txt");
        return sBuildFilePath;
    }
    public static void LoadFromBuildFile()
    {
        string sBuildFilePath = GetFilePath();
        string[] tLines = File.ReadAllLines(sBuildFilePath);
        version = tLines[0];
        build = int.Parse(tLines[1]);
        // Takes the text after the first '=', and anything other than "0" enables the flag; for
        // example "allowUnsafeCode=1" gives true. A third line without '=' throws.
        allowUnsafeCode = tLines[2].Split('=')[1] != "0";
        // Each extra line is appended with a leading "\n", so GetDataText's output reproduces them
        // after the flag line.
        comment = null;
        for(int i=3; i < tLines.Length; i++)
        {
            comment += "\n" + tLines[i];
        }
    }
    public static string GetVersionBuild()
    {
        return "Version " + version + " build " + build + (Application.isEditor ? " (Editor)" : null) + (GGame.isDemo ? " DEMO" : null) + (GGame.isPGW ? " PGW2023" : null);
    }
    public static string GetVersion()
    {
        return version;
    }
    public static int GetBuild()
    {
        return build;
    }
    public static string GetVersionPointBuild()
    {
        // With the static defaults this returns "0.0.1".
        return version + "." + build;
    }
    public static string GetDataText()
    {
        return version + "\n" + build + "\nallowUnsafeCode=" + (allowUnsafeCode ? "1" : "0") + comment;
    }
}
