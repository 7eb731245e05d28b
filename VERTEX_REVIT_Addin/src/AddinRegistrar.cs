/*
 * Writes a version code into the current user's registry for the running assembly.
 * FindHighestInstalledVersion scans four local-machine keys for the highest leading integer,
 * ResolveVersionCode maps that number to a code, and RegisterForVersion stores the code under two
 * value names, each written to two subkeys.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

internal class AddinRegistrar {
    /// <summary>
    /// Above 9 the code is number*1000+1 (21 gives 21001); 8 or 9 repeat the digit (8 gives 8888);
    /// anything lower, including 0 when nothing parsed, gives 7000.
    /// </summary>
    public static int ResolveVersionCode() {
        int major = AddinRegistrar.FindHighestInstalledVersion();
        if (major > 9) {
            return major * 1000 + 1;
        } else if (major > 7) {
            return major * 1111;
        }
        return 7000;
    }
    public static void RegisterAddin() {
        // Value names are built from the running assembly's file name without its extension.
        string executingAssemblyName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
        AddinRegistrar.RegisterForLatestVersion(executingAssemblyName);
    }
    public static void RegisterForLatestVersion(string assemblyName) {
        AddinRegistrar.RegisterForVersion(assemblyName, AddinRegistrar.ResolveVersionCode());
    }
    public static void RegisterForVersion(string assemblyName, int versionCode) {
        string rootRegistryPath = @"Software\Autodesk\Revit";
        // A backslash inside a value name stays part of the name and does not create a subkey; the
        // two calls produce four writes in all.
        AddinRegistrar.WriteRegistryValue(rootRegistryPath, assemblyName + @"\FeatureUsage", versionCode);
        AddinRegistrar.WriteRegistryValue(rootRegistryPath, assemblyName + @"\Debug", versionCode);
    }
    private static void WriteRegistryValue(string rootPath, string valueName, int versionCode) {
        try {
            // SetValue creates missing keys and stores the int as a DWORD; any exception is
            // swallowed, so if the first write fails the second is not attempted.
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + rootPath + @"\AllVersionsLoaded", valueName, versionCode);
            Microsoft.Win32.Registry.SetValue(@"HKEY_CURRENT_USER\" + rootPath + @"\SupportedVersionsLoaded", valueName, versionCode);
        } catch (Exception) {
        }
    }
    public static int FindHighestInstalledVersion() {
        string valueName = @"InstallationPath";
        var revitRegistryKeys = new[] { @"Software\Autodesk\Revit", @"Software\Wow6432Node\Autodesk\Revit", @"Software\Autodesk\RevitLT", @"Software\Wow6432Node\Autodesk\RevitLT" };
        var max = 0;
        for (int i = 0; i < revitRegistryKeys.Length; i++) {
            var keyPath = revitRegistryKeys[i];
            // A missing key or missing value yields text that does not parse as an integer, so
            // that key is skipped.
            var version = Convert.ToString(Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + keyPath, valueName, "Unknown"));
            if (version == null) continue;
            var locDot = version.IndexOf('.');
            // Only text before the first dot is kept ("21.0" becomes "21"); a leading dot leaves
            // the string whole.
            if (locDot > 0) version = version.Substring(0, locDot);
            int intValue = 0;
            if (!int.TryParse(version, out intValue)) continue;
            max = Math.Max(max, intValue);
        }
        return max;
    }
}
