/*
 * Returns the add-in's folder under the user's application data folder, creating it when missing
 * so callers can write files there straight away.
 */
using System;
using System.IO;

namespace Act.Outlook.API.Services
{
    public static class PathProvider
    {
        private const string AppSubFolder       = "ActOutlookAddin";

        public static string RootFolder()
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                AppSubFolder);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;
        }
    }
}
