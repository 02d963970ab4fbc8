/*
 * Fetches a version file from a web folder, saves it locally, and returns the '|'-separated fields
 * of one chosen line of it, or null if either step fails.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SDF3Konfigurator
{
    class update
    {
        public static List<String> getUpdateInfo(String downloadsURL, String versionFile, String resourceDownloadFolder, int startLine)
        {
            if (!Directory.Exists(resourceDownloadFolder))
            {
                Directory.CreateDirectory(resourceDownloadFolder);
            }


            // The path is built by plain concatenation, so resourceDownloadFolder must end with a
            // path separator.
            if (webdata.downloadFromWeb(downloadsURL, versionFile, resourceDownloadFolder)) return populateInfoFromWeb(versionFile, resourceDownloadFolder, startLine);
            return null;
        }


        private static List<String> populateInfoFromWeb(String versionFile, String resourceDownloadFolder, int line)
        {
            List<String> info = new List<String>();
            int i = 0;
            // startLine counts from zero. If the chosen line is "2.1|notes", the result is ["2.1",
            // "notes"], and a file with fewer lines gives null.
            foreach (String infoLine in System.IO.File.ReadAllLines(resourceDownloadFolder + versionFile))
            {
                if (i == line)
                {
                    foreach (String str in infoLine.Split('|')) info.Add(str);
                    return info;
                }

                i++;
            }
            return null;
        }

    }
}
