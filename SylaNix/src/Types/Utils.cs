/*
 * One shared helper instance, I, is created by the static constructor after a one-time settings
 * upgrade. It resolves the assembly folder, deletes files or folders, converts strings to and from
 * base64, serializes objects to JSON, and copies SettingsInfo to and from the application's stored
 * settings. The conversion helpers log failures and return an empty string instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using SylaNix.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NLog;

namespace SylaNix.Types
{
    public class Utils
    {
        public static Utils I { get; private set; }

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();

        static Utils()
        {
            //Upgrade
            if (Properties.Settings.Default.UpgradeRequired)
            {
                Properties.Settings.Default.Upgrade();
                Properties.Settings.Default.UpgradeRequired = false;
                Properties.Settings.Default.Save();
            }

            I = new Utils();
        }

        private Utils()
        {
        }

        /// <summary>
        /// Folder of the executing assembly file, which need not match the working directory.
        /// </summary>
        public string RootDir()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// A file path is checked first and a folder is deleted with all its contents; a path that
        /// fails IsValid or does not exist is ignored, and delete errors propagate.
        /// </summary>
        public void DeleteFileOrDir(string pathOrDir)
        {
            if (pathOrDir.IsValid() == true)
            {
                if (File.Exists(pathOrDir) == true)
                {
                    File.Delete(pathOrDir);
                }
                else if (Directory.Exists(pathOrDir) == true)
                {
                    Directory.Delete(pathOrDir, true);
                }
            }
        }

        /// <summary>
        /// Encodes the UTF-8 bytes, so "hi" (0x68 0x69) gives "aGk="; a null value throws inside,
        /// is logged, and yields an empty string.
        /// </summary>
        public string ToBase64(string value)
        {
            var result = string.Empty;

            try
            {
                result = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while converting string to base64");
            }

            return result;
        }

        /// <summary>
        /// Reverses ToBase64, so "aGk=" gives "hi"; malformed input is logged and yields an empty
        /// string.
        /// </summary>
        public string FromBase64(string value64)
        {
            var result = string.Empty;

            try
            {
                var data = Convert.FromBase64String(value64);
                result = System.Text.Encoding.UTF8.GetString(data);
            }
            catch (Exception e)
            {
                Log.Error(e, "Threw while converting a string from base 64");
            }

            return result;
        }

        /// <summary>
        /// Produces indented JSON that omits null properties and writes enums as camelCase names. A
        /// top-level enum has its quotes stripped, so Primitives.ExportStates.Successful becomes
        /// successful.
        /// </summary>
        public string Serialize<T>(T obj)
        {
            var result = string.Empty;

            try
            {
                var settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
                settings.Converters.Add(new StringEnumConverter(new CamelCaseNamingStrategy(), true));
                result = JsonConvert.SerializeObject(obj, Formatting.Indented, settings);

                if (obj.GetType().IsEnum == true)
                {
                    result = result.Replace("\"", string.Empty);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Thew while serializing object");
            }

            return result;
        }

        public SettingsInfo GetSettingsInfo()
        {
            var info = new SettingsInfo
            {
                VxHost = Properties.Settings.Default.VxHost,
                VxPort = Properties.Settings.Default.VxPort,
                WebPort = Properties.Settings.Default.WebPort
            };

            return info;
        }

        /// <summary>
        /// info must not be null; the three values are written and then persisted together by Save.
        /// </summary>
        public void SetSettingsInfo(SettingsInfo info)
        {
            Properties.Settings.Default.VxHost = info.VxHost;
            Properties.Settings.Default.VxPort = info.VxPort;
            Properties.Settings.Default.WebPort = info.WebPort;
            Properties.Settings.Default.Save();
        }
    }
}
