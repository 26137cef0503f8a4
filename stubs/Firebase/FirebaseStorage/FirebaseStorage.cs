// Stand-in for Plugin.FirebaseStorage and the Cloud Storage bucket: uploaded files are copied
// under a temporary folder of this process, and download URLs are file:// URIs of the copies.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.FirebaseStorage
{
    public static class CrossFirebaseStorage
    {
        public static IFirebaseStorage Current { get; } = new FirebaseStorage();
    }

    public interface IFirebaseStorage
    {
        IStorage Instance { get; }
    }

    public interface IStorage
    {
        IStorageReference RootReference { get; }
    }

    public interface IUploadState
    {
        long BytesTransferred { get; }
        long TotalByteCount { get; }
    }

    /// <summary>
    /// Lets a caller pause an upload; uploads here are a single copy, so nothing waits on it.
    /// </summary>
    public struct PauseToken
    {
    }

    public interface IStorageReference
    {
        IStorageReference Child(string path);
        Task PutFileAsync(string filePath, IProgress<IUploadState> progress = null, CancellationToken cancellationToken = default, PauseToken pauseToken = default);
        Task<Uri> GetDownloadUrlAsync();
    }

    public class FirebaseStorageException : Exception
    {
        public FirebaseStorageException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    internal sealed class FirebaseStorage : IFirebaseStorage, IStorage
    {
        public IStorage Instance => this;

        public IStorageReference RootReference { get; } = new StorageReference("");
    }

    internal sealed class StorageReference : IStorageReference
    {
        private static readonly Lazy<string> BucketFolder = new Lazy<string>(() =>
        {
            var folder = Path.Combine(Path.GetTempPath(), "firebase-storage-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try { Directory.Delete(folder, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            };
            return folder;
        });

        public StorageReference(string fullPath)
        {
            FullPath = fullPath;
        }

        internal string FullPath { get; }

        public IStorageReference Child(string path)
        {
            var segments = (path ?? "").Split('/').Where(s => s.Length > 0).ToList();
            if (segments.Count == 0)
                throw new ArgumentException("The child path must not be empty.", nameof(path));
            // Segments with characters the local file system rejects throw here, though Cloud
            // Storage object names may contain them.
            if (segments.Any(s => s == "." || s == ".." || s.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                throw new ArgumentException($"Invalid child path: {path}", nameof(path));
            var joined = string.Join("/", segments);
            return new StorageReference(FullPath.Length == 0 ? joined : FullPath + "/" + joined);
        }

        private string LocalPath =>
            Path.Combine(new[] { BucketFolder.Value }.Concat(FullPath.Split('/')).ToArray());

        /// <summary>
        /// The progress reporter is never called, and cancellation is checked only once, before the
        /// copy, whereas Firebase Storage reports progress as bytes are sent.
        /// </summary>
        public Task PutFileAsync(string filePath, IProgress<IUploadState> progress = null, CancellationToken cancellationToken = default, PauseToken pauseToken = default)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (FullPath.Length == 0)
                    throw new FirebaseStorageException("Cannot upload to the root reference.");
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                    throw new FirebaseStorageException($"The file to upload does not exist: {filePath}");

                var target = LocalPath;
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(filePath, target, true);
                return Task.CompletedTask;
            }
            catch (OperationCanceledException)
            {
                return Task.FromCanceled(cancellationToken);
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
            }
        }

        public Task<Uri> GetDownloadUrlAsync()
        {
            var target = LocalPath;
            if (FullPath.Length == 0 || !File.Exists(target))
                return Task.FromException<Uri>(new FirebaseStorageException("Object does not exist at location."));
            return Task.FromResult(new Uri(new Uri(target).AbsoluteUri));
        }
    }
}
