/*
 * Uploads one file over HTTP as a series of POSTs, each carrying the next piece of the file and
 * its start offset, and reports progress and the final state through events. Upload marks the
 * object as uploading and starts SendChunks on the thread pool without waiting for it. Every event
 * is posted through the dispatcher given to the constructor, so handlers run on that dispatcher's
 * thread rather than on the worker.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace SimpleMVVMFileUpload
{
    public enum FileUploadStatus { Pending, Uploading, Complete, Error }

    /// <summary>The whole percentage of the file sent so far.</summary>
    public class UploadProgressChangedEventArgs : EventArgs
    {
        public int ProgressPercentage { get; set; }
    }

    /// <summary>Sends a file to the upload handler in ChunkSize pieces, raising its events on the dispatcher.</summary>
    public class FileUpload
    {
        /// <summary>
        /// One client shared by every FileUpload instance.
        /// </summary>
        internal static readonly HttpClient Client = new HttpClient();
        private readonly Dispatcher _Dispatcher;
        private readonly Uri _UploadUrl;
        private readonly FileInfo _File;

        public FileUpload(Dispatcher dispatcher, Uri uploadUrl, FileInfo file)
        {
            _Dispatcher = dispatcher;
            _UploadUrl = uploadUrl;
            _File = file;
        }

        public long ChunkSize { get; set; }
        public FileUploadStatus Status { get; private set; }
        public event EventHandler StatusChanged;
        public event EventHandler<UploadProgressChangedEventArgs> UploadProgressChanged;

        public void Upload()
        {
            // Set at once, before the worker starts, and without raising StatusChanged.
            Status = FileUploadStatus.Uploading;
            Task.Run(SendChunks);
        }

        private async Task SendChunks()
        {
            FileUploadStatus status = FileUploadStatus.Complete;
            try
            {
                using (FileStream stream = _File.OpenRead())
                {
                    long sent = 0;
                    // A do-while, so an empty file still sends one empty POST with StartByte 0.
                    do
                    {
                        // Each piece is ChunkSize bytes or whatever remains: with ChunkSize
                        // 4,194,304, a 9,000,000-byte file goes as 4,194,304, 4,194,304 and
                        // 611,392 bytes.
                        byte[] chunk = new byte[Math.Min(ChunkSize, stream.Length - sent)];
                        // Throws if the file gives fewer bytes than expected, which ends the
                        // upload in Error.
                        stream.ReadExactly(chunk);
                        string url = string.Format("{0}?filename={1}&StartByte={2}", _UploadUrl.AbsoluteUri, Uri.EscapeDataString(_File.Name), sent);
                        (await Client.PostAsync(url, new ByteArrayContent(chunk))).EnsureSuccessStatusCode();
                        sent += chunk.Length;
                        // Truncated whole percent: 4,194,304 × 100 / 9,000,000 gives 46. An empty
                        // file counts as 100.
                        int percent = stream.Length == 0 ? 100 : (int)(sent * 100 / stream.Length);
                        _Dispatcher.BeginInvoke(() => UploadProgressChanged?.Invoke(this, new UploadProgressChangedEventArgs { ProgressPercentage = percent }));
                    }
                    while (sent < stream.Length);
                }
            }
            catch
            {
                // Any failure (opening, reading or a non-success reply) becomes Error, and the
                // exception is not passed on.
                status = FileUploadStatus.Error;
            }
            // This is queued after the last progress call, so listeners see the final status only
            // after the last percentage.
            _Dispatcher.BeginInvoke(() =>
            {
                Status = status;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            });
        }
    }
}
