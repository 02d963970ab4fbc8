/*
 * Carries download progress: the bytes received so far and the expected total.
 */
namespace SDF3Konfigurator
{
    public delegate void BytesDownloadedEventHandler(ByteArgs e);

    public class ByteArgs
    {
        public int downloaded { get; set; }
        public int total { get; set; }
    }
}
