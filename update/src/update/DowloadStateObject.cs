/*
 * Groups the state of one download: received bytes, cancel flag, error, progress control, wait
 * event, address and web client.
 */
using System;
using System.Net;
using System.Threading;

namespace update
{
    public class DowloadStateObject
    {
        public byte[] DowloadBuff { get; set; }
        public bool Canceled { get; set; }
        public Exception Error { get; set; }
        public UCWait WaitPrgs { get; set; }
        public AutoResetEvent SyncObject { get; set; }
        public Uri Url { get; set; }
        public WebClient WebDownloadClient { get; set; }
    }
}
