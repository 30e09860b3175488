using System;
using System.IO;
using SharpCompress.Readers;
using SharpCompress.Readers.Rar;

namespace Meldavio
{
    /// <summary>
    /// Reads a RAR archive entry by entry: ReadHeader moves to the next entry, which is then either
    /// skipped or extracted. The decompression is SharpCompress's.
    /// </summary>
    public class Unrar : IDisposable
    {
        /// <summary>
        /// How the archive is opened
        /// </summary>
        public enum OpenMode
        {
            Extract
        }

        private string _archivePathName = string.Empty;
        private string _destinationPath = string.Empty;
        private RARFileInfo _currentFile;
        private Stream _stream;
        private RarReader _reader;

        public Unrar()
        {
        }

        /// <summary>
        /// The archive's path, as given to Open
        /// </summary>
        public string ArchivePathName
        {
            get { return _archivePathName; }
        }

        /// <summary>
        /// The folder that Extract writes into
        /// </summary>
        public string DestinationPath
        {
            get { return _destinationPath; }
            set { _destinationPath = value; }
        }

        /// <summary>
        /// The entry read by the last ReadHeader
        /// </summary>
        public RARFileInfo CurrentFile
        {
            get { return _currentFile; }
        }

        /// <summary>
        /// Opens the archive, closing one opened before
        /// </summary>
        public void Open(string archivePathName, OpenMode openMode)
        {
            Close();
            _archivePathName = archivePathName;
            _stream = File.OpenRead(archivePathName);
            _reader = RarReader.Open(_stream);
        }

        /// <summary>
        /// Moves to the next entry and fills CurrentFile
        /// </summary>
        /// <returns>false at the end of the archive</returns>
        public bool ReadHeader()
        {
            _currentFile = null;
            if (_reader == null || !_reader.MoveToNextEntry())
                return false;
            SharpCompress.Common.IEntry entry = _reader.Entry;
            RARFileInfo info = new RARFileInfo();
            info.FileName = entry.Key;
            info.IsDirectory = entry.IsDirectory;
            info.PackedSize = entry.CompressedSize;
            info.UnpackedSize = entry.Size;
            info.FileCRC = entry.Crc;
            info.FileTime = entry.LastModifiedTime ?? DateTime.MinValue;
            _currentFile = info;
            return true;
        }

        /// <summary>
        /// Leaves the current entry unextracted; the next ReadHeader passes over it
        /// </summary>
        public void Skip()
        {
        }

        /// <summary>
        /// Writes the current entry into DestinationPath, under the entry's own path
        /// </summary>
        public void Extract()
        {
            if (_currentFile == null || _currentFile.IsDirectory)
                return;
            string target = Path.Combine(_destinationPath, _currentFile.FileName);
            string folder = Path.GetDirectoryName(target);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
            using (FileStream output = File.Create(target))
                _reader.WriteEntryTo(output);
            _currentFile.BytesExtracted = _currentFile.UnpackedSize;
        }

        public void Dispose()
        {
            Close();
            GC.SuppressFinalize(this);
        }

        private void Close()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_stream != null)
            {
                _stream.Dispose();
                _stream = null;
            }
        }
    }
}
