/*
 * Downloads one file into memory in 1 KB chunks, raises bytesDownloaded as it goes, then writes
 * the bytes to targetFolder plus file, overwriting any existing copy.
 */
using System;
using System.IO;
using System.Net;

namespace SDF3Konfigurator
{
    class webdata
    {
        /// <summary>
        /// The same ByteArgs instance is passed to every notification of a download.
        /// </summary>
        public static event BytesDownloadedEventHandler bytesDownloaded;
        /// <summary>
        /// Returns true only when the whole body was saved. Any exception, including the 2-second
        /// request timeout, is caught and turns into false.
        /// </summary>
        public static bool downloadFromWeb(string URL, string file, string targetFolder)
        {
            try
            {
                byte[] bytes = new byte[] { };
                WebRequest request = WebRequest.Create(URL + file);
                request.Timeout = 2000;
                WebResponse resp = request.GetResponse();
                Stream stream = resp.GetResponseStream();
                byte[] buffer = new byte[1024];
                int total = (int)resp.ContentLength;
                // A missing length (-1) or an empty body fails before anything is written to disk.
                if (total < 1) return false;
                int len = 0;

                ByteArgs args = new ByteArgs();
                args.downloaded = 0;
                args.total = total;

                // The first notification reports 0 of total.
                if (bytesDownloaded != null) bytesDownloaded(args);

                using (var ms = new MemoryStream())
                {

                    do
                    {
                        len = stream.Read(buffer, 0, buffer.Length);

                        // A zero-length read marks the end of the body, and the last notification
                        // reports downloaded equal to total.
                        if (len == 0)
                        {
                            args.downloaded = total;
                            args.total = total;
                            if (bytesDownloaded != null) bytesDownloaded(args);
                            break;
                        }

                        ms.Write(buffer, 0, len);
                        // Here downloaded holds the size of this chunk alone, such as 1024, not a
                        // running sum.
                        args.downloaded = len;
                        args.total = total;
                        if (bytesDownloaded != null) bytesDownloaded(args);

                    } while (true);
                    bytes = ms.ToArray();

                }

                stream.Close();

                // The target is built by concatenation, so targetFolder must end with a path
                // separator.
                FileStream resultFile = new FileStream(targetFolder + file, FileMode.Create);
                resultFile.Write(bytes, 0, bytes.Length);
                resultFile.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }
}
