// Stand-in for the DotNetNuke host: logging, localization and the analytics configuration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using DotNetNuke.Common;

namespace DotNetNuke.Instrumentation
{
    public interface ILog
    {
        void Info(object message);
        void Error(object message);
        void Error(object message, Exception exception);
    }

    public class LoggerSource
    {
        public static LoggerSource Instance { get; } = new LoggerSource();

        public ILog GetLogger(Type type) => new Logger(type.FullName);

        // Writes each entry as one line to standard error.
        private class Logger : ILog
        {
            private readonly string _name;

            public Logger(string name)
            {
                _name = name;
            }

            public void Info(object message) => Console.Error.WriteLine($"INFO {_name} - {message}");

            public void Error(object message) => Console.Error.WriteLine($"ERROR {_name} - {message}");

            public void Error(object message, Exception exception) => Error($"{message}: {exception}");
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public static class Localization
    {
        /// <summary>
        /// reads the value of key + ".Text" from the .resx, "~/" being the site's root folder
        /// </summary>
        public static string GetString(string key, string resourceFile)
        {
            // Unlike DNN, which also looks up culture-specific resource files and caches what it
            // reads, this loads only the one named .resx on every call.
            var path = Path.Combine(Globals.ApplicationMapPath, resourceFile.Replace("~/", string.Empty));
            return XDocument.Load(path).Root?.Elements("data")
                .FirstOrDefault(d => (string)d.Attribute("name") == key + ".Text")?.Element("value")?.Value;
        }
    }
}

namespace DotNetNuke.Services.Analytics.Config
{
    public class AnalyticsSetting
    {
        public string SettingName { get; set; }
        public string SettingValue { get; set; }
    }

    public class AnalyticsSettingCollection : List<AnalyticsSetting>
    {
    }

    public class AnalyticsRule
    {
        public string Label { get; set; }
        public string Value { get; set; }
        public int TabId { get; set; }
        public int RoleId { get; set; }
    }

    public class AnalyticsRuleCollection : List<AnalyticsRule>
    {
    }

    /// <summary>
    /// an analytics engine's configuration, kept as &lt;name&gt;.config XML in the site's root folder
    /// </summary>
    public class AnalyticsConfiguration
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(AnalyticsConfiguration));

        public AnalyticsSettingCollection Settings { get; set; }
        public AnalyticsRuleCollection Rules { get; set; }

        public static AnalyticsConfiguration GetConfig(string analyticsEngineName)
        {
            var path = ConfigPath(analyticsEngineName);
            if (!File.Exists(path))
            {
                return null;
            }
            using (var stream = File.OpenRead(path))
            {
                return (AnalyticsConfiguration)Serializer.Deserialize(stream);
            }
        }

        public static void SaveConfig(string analyticsEngineName, AnalyticsConfiguration config)
        {
            using (var stream = File.Create(ConfigPath(analyticsEngineName)))
            {
                Serializer.Serialize(stream, config);
            }
        }

        private static string ConfigPath(string analyticsEngineName) => Path.Combine(Globals.ApplicationMapPath, analyticsEngineName + ".config");
    }
}
