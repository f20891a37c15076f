// Stand-in for the maker's registry reader: configuration values under a registry path (with defaults), My files folder, file associations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Principal;
using Microsoft.Win32;

namespace RegistryReader
{
    public enum ConfigEntry { MajorVersion, MinorVersion, BuildVersion, Title, Copyright, Trademark }

    public enum StudentRegistryEntry { Context }

    public enum OpenReturnValue { Ok, Error }

    public class ConfigurationEventArgs : EventArgs
    {
        public ConfigurationEventArgs(ConfigEntry entry, object value)
        {
            Entry = entry;
            Value = value;
        }

        public ConfigEntry Entry { get; }
        public object Value { get; }
    }

    public delegate void ConfigurationEventHandler(object sender, ConfigurationEventArgs e);

    public class StudentConfiguration
    {
        public enum CreateDirectoryType { MyFiles }

        private static readonly Dictionary<ConfigEntry, object> defaults = new Dictionary<ConfigEntry, object>
        {
            { ConfigEntry.MajorVersion, 1 },
            { ConfigEntry.MinorVersion, 0 },
            { ConfigEntry.BuildVersion, "1.0.0" },
            { ConfigEntry.Title, "" },
            { ConfigEntry.Copyright, "Copyright (c) Language Lab" },
            { ConfigEntry.Trademark, "" },
        };

        private readonly string logIdPrefix;
        private readonly string registryPath;
        private readonly string myFilesDir;
        private RegistryKey root = Registry.LocalMachine;

        public event ConfigurationEventHandler CallbackEvent;

        public StudentConfiguration(string logIdPrefix, string registryPath, string myFilesDir)
        {
            this.logIdPrefix = logIdPrefix;
            this.registryPath = registryPath;
            this.myFilesDir = myFilesDir;
        }

        public OpenReturnValue Open()
        {
            foreach (RegistryKey hive in new[] { Registry.LocalMachine, Registry.CurrentUser })
            {
                try
                {
                    using (RegistryKey key = hive.CreateSubKey(registryPath))
                    {
                        if (key == null)
                        {
                            continue;
                        }
                    }
                    root = hive;
                    return OpenReturnValue.Ok;
                }
                catch (Exception ex)
                {
                    Logger.LoggerClient.Log.LogWarning(logIdPrefix + "_error", "registry " + hive.Name + "\\" + registryPath + ": " + ex.Message);
                }
            }
            return OpenReturnValue.Error;
        }

        public void SetPropertyString(ConfigEntry e, string v)
        {
            try
            {
                using (RegistryKey key = root.CreateSubKey(registryPath))
                {
                    key?.SetValue(e.ToString(), v ?? "", RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                Logger.LoggerClient.Log.LogError(logIdPrefix + "_error", "registry write " + e + ": " + ex.Message);
            }
            CallbackEvent?.Invoke(this, new ConfigurationEventArgs(e, v));
        }

        public string GetPropertyString(ConfigEntry e)
        {
            return Convert.ToString(readValue(e)) ?? "";
        }

        public int GetPropertyInt(ConfigEntry e)
        {
            return int.TryParse(Convert.ToString(readValue(e)), out int i) ? i : (defaults[e] is int d ? d : 0);
        }

        public string GetDefaultEntry(StudentRegistryEntry e)
        {
            return e == StudentRegistryEntry.Context ? "Default" : "";
        }

        public void CreateDirectory(CreateDirectoryType t, string dir)
        {
            string path = string.IsNullOrEmpty(dir) ? myFilesDir : dir;
            if (!string.IsNullOrEmpty(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public void FileAssociate(string extensions, string name)
        {
            string exe = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).Location;
            using (RegistryKey classes = Registry.CurrentUser.CreateSubKey(@"Software\Classes"))
            {
                foreach (string pattern in (extensions ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string ext = pattern.Trim().TrimStart('*');
                    if (!ext.StartsWith("."))
                    {
                        ext = "." + ext;
                    }
                    using (RegistryKey key = classes.CreateSubKey(ext))
                    {
                        key.SetValue("", name);
                    }
                }
                using (RegistryKey command = classes.CreateSubKey(name + @"\shell\open\command"))
                {
                    command.SetValue("", "\"" + exe + "\" \"%1\"");
                }
            }
        }

        public bool AdminUser
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    return Environment.UserName == "root";
                }
                try
                {
                    return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        private object readValue(ConfigEntry e)
        {
            try
            {
                using (RegistryKey key = root.OpenSubKey(registryPath))
                {
                    object v = key?.GetValue(e.ToString());
                    if (v != null)
                    {
                        return v;
                    }
                }
            }
            catch (Exception)
            {
            }
            return defaults[e];
        }
    }
}
