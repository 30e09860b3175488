using System;

namespace Meldavio
{
    /// <summary>
    /// Data for a new volume notification
    /// </summary>
    public class NewVolumeEventArgs
    {
        public string VolumeName;
        /// <summary>
        /// Moving to a new volume goes ahead unless a handler sets this to false.
        /// </summary>
        public bool ContinueOperation = true;

        public NewVolumeEventArgs(string volumeName)
        {
            this.VolumeName = volumeName;
        }
    }

    /// <summary>
    /// Data for a missing volume notification
    /// </summary>
    public class MissingVolumeEventArgs
    {
        public string VolumeName;
        /// <summary>
        /// A missing volume stops the operation unless a handler sets this to true.
        /// </summary>
        public bool ContinueOperation = false;

        public MissingVolumeEventArgs(string volumeName)
        {
            this.VolumeName = volumeName;
        }
    }

    /// <summary>
    /// Data for a data available notification
    /// </summary>
    public class DataAvailableEventArgs
    {
        /// <summary>
        /// readonly fixes only the array reference; handlers can still change its bytes.
        /// </summary>
        public readonly byte[] Data;
        public bool ContinueOperation = true;

        public DataAvailableEventArgs(byte[] data)
        {
            this.Data = data;
        }
    }

    /// <summary>
    /// Data for a password request
    /// </summary>
    public class PasswordRequiredEventArgs
    {
        /// <summary>
        /// Starts as an empty string, never null.
        /// </summary>
        public string Password = string.Empty;
        public bool ContinueOperation = true;

        public PasswordRequiredEventArgs()
        {
        }
    }

    /// <summary>
    /// Data for a new file notification
    /// </summary>
    public class NewFileEventArgs
    {
        public RARFileInfo fileInfo;

        public NewFileEventArgs(RARFileInfo fileInfo)
        {
            this.fileInfo = fileInfo;
        }
    }

    /// <summary>
    /// Data for an extraction progress notification
    /// </summary>
    public class ExtractionProgressEventArgs
    {
        public string FileName;
        public long FileSize;
        public long BytesExtracted;
        public double PercentComplete;
        /// <summary>
        /// Extraction continues unless a handler sets this to false.
        /// </summary>
        public bool ContinueOperation = true;

        public ExtractionProgressEventArgs()
        {
        }
    }

    /// <summary>
    /// Information about a file inside a RAR archive
    /// </summary>
    public class RARFileInfo
    {
        public string FileName;
        public bool ContinuedFromPrevious = false;
        public bool ContinuedOnNext = false;
        public bool IsDirectory = false;
        public long PackedSize = 0;
        public long UnpackedSize = 0;
        public int HostOS = 0;
        public long FileCRC = 0;
        public DateTime FileTime;
        public int VersionToUnpack = 0;
        public int Method = 0;
        public int FileAttributes = 0;
        public long BytesExtracted = 0;

        /// <summary>
        /// Percentage of the file extracted so far
        /// </summary>
        public double PercentComplete
        {
            get
            {
                // The zero check avoids NaN or infinity for empty files. For example, 512 of 2048
                // bytes gives 25.0.
                if (this.UnpackedSize != 0)
                    return ((double)this.BytesExtracted / (double)this.UnpackedSize) * 100.0;
                return 0;
            }
        }

        public RARFileInfo()
        {
        }
    }
}
