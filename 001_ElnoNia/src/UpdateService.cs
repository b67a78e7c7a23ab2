#region Using Directives

using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Reflection;

#endregion

namespace ElnoNia
{
    /// <summary>
    /// Asks the update server, whose address is the appSettings entry UpdateServerUrl, for a newer
    /// release. The server publishes the release's version as version.txt and its setup program
    /// as ElnoNia.Setup.exe.
    /// </summary>
    public static class UpdateService
    {
        private const string UpdateServerUrlSetting = "UpdateServerUrl";
        private const string VersionFileName = "version.txt";
        private const string SetupFileName = "ElnoNia.Setup.exe";

        /// <summary>
        /// True when the published version is newer than this program's. An unset address, an
        /// unreachable server or an unreadable version gives false, so the program runs on.
        /// </summary>
        public static bool IsUpdateAvailable()
        {
            try
            {
                using (WebClient wc = new WebClient())
                {
                    Version publishedVersion = new Version(wc.DownloadString(GetServerFileUrl(VersionFileName)).Trim());
                    return publishedVersion > Assembly.GetExecutingAssembly().GetName().Version;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The address of the published setup program.
        /// </summary>
        public static string GetUpdateUrl()
        {
            return GetServerFileUrl(SetupFileName);
        }

        /// <summary>
        /// True for an absolute http or https address.
        /// </summary>
        public static bool IsValidURL(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// True when the file carries a valid embedded signature of the vendor.
        /// </summary>
        public static bool VerifyHPSignature(string filePath)
        {
            return WinTrust.VerifyHPSignature(filePath);
        }

        /// <summary>
        /// Deletes the file; a file that is not there is no error.
        /// </summary>
        public static void DeleteFile(string filePath)
        {
            File.Delete(filePath);
        }

        private static string GetServerFileUrl(string fileName)
        {
            return new Uri(new Uri(ConfigurationManager.AppSettings[UpdateServerUrlSetting]), fileName).ToString();
        }
    }

    /// <summary>
    /// Folders of the user's profile that the program saves files to.
    /// </summary>
    public static class KnownFolders
    {
        /// <summary>
        /// The user's Downloads folder.
        /// </summary>
        public static string GetDownloadPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        }
    }
}
