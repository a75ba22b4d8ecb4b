/*
 * Keeps the site-root SiteAnalytics.config in step with the copy shipped in the connector's
 * folder. UpdateSiteAnalyticsConfig compares SHA-256 hashes of the two files' text. When they
 * differ, it backs up the current root file into a timestamped folder under Config and then
 * overwrites it with the shipped copy. Once a comparison has run, a static flag stops later calls
 * from repeating it, whether it succeeded, failed or found a file missing.
 */
#region Using Statements

using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using DotNetNuke.Common;
using DotNetNuke.Instrumentation;

#endregion

namespace Welsatix.GoogleAnalyticsConnector.Services
{
    public static class UpgradeSiteAnalytics
    {
        private static readonly ILog Logger = LoggerSource.Instance.GetLogger(typeof (ServiceRouteMapper));
        private static bool _configChecked = false;

        public static void UpdateSiteAnalyticsConfig()
        {
            if (_configChecked)
            {
                return;
            }
            
            try
            {
                var siteAnalyticsConfigFile = Path.Combine(Globals.ApplicationMapPath, "SiteAnalytics.config");
                var newSiteAnalyticsConfigFile = Path.Combine(Globals.ApplicationMapPath, @"DesktopModules\DrameTra\Connectors\GoogleAnalytics", "SiteAnalytics.config");
                // Nothing is changed when either file is absent.
                if (!File.Exists(siteAnalyticsConfigFile) || !File.Exists(newSiteAnalyticsConfigFile))
                {
                    //make sure this check only occurs 1 time per app-start
                    _configChecked = true;
                    return;
                }

                var hash1 = Hash(File.ReadAllText(siteAnalyticsConfigFile));
                var hash2 = Hash(File.ReadAllText(newSiteAnalyticsConfigFile));
                // Because contents are hashed, an identical file is never rewritten or backed up.
                if (hash1 != hash2)
                {
                    if (File.Exists(siteAnalyticsConfigFile))
                    {
                        //backup file
                        // ReSharper disable once FormatStringProblem
                        var backupPath = Path.Combine(Globals.ApplicationMapPath, @"Config", string.Format(@"Backup_{0:yyyyMMddHHmm}", DateTime.Now), "SiteAnalytics.config");
                        Logger.Info($"Creating backup of {siteAnalyticsConfigFile} to {backupPath}");
                        BackupFile(siteAnalyticsConfigFile, backupPath);                        
                    }                   

                    //refresh SiteAnalytics.config to new version
                    Logger.Info($"Updating {siteAnalyticsConfigFile} from {newSiteAnalyticsConfigFile}");
                    File.Copy(newSiteAnalyticsConfigFile, siteAnalyticsConfigFile, true);                                       
                }                
            }
            catch (Exception ex)
            {
                Logger.Error("Error while updating the SiteAnalytics.config", ex);                
            }
            // This is also set after the catch, so a failed update is not retried on later calls.
            _configChecked = true;
        }

        private static string Hash(string input)
        {
            // Produces 64 lowercase hex characters, two for each byte of the 32-byte SHA-256
            // digest.
            var hash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(input));
            return string.Join("", hash.Select(b => b.ToString("x2")).ToArray());
        }
        
        private static void BackupFile(string fileName, string backupFileName)
        {
            // Creates the backup's folder when needed; an existing backup file at the same path is
            // overwritten.
            var parent = Path.GetDirectoryName(backupFileName);
            if (string.IsNullOrEmpty(parent))
            {
                throw new DirectoryNotFoundException(parent);
            }

            if (!Directory.Exists(parent))
            {
                Directory.CreateDirectory(parent);
            }

            File.Copy(fileName, backupFileName, true);
        }

    }
}
