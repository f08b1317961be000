// Stand-in for the Squid-Box.SevenZipSharp package, which no registry here serves: only the
// members that Helper.Extract calls. The extraction itself is handed on to SharpCompress, which
// reads 7z and zip without the 7-Zip library.
using System;
using System.IO;
using System.Linq;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace SevenZip
{
    public abstract class SevenZipBase
    {
        /// <summary>
        /// SharpCompress does not load the 7-Zip library, so the path is not used.
        /// </summary>
        public static void SetLibraryPath(string libraryPath)
        {
        }
    }

    public class ProgressEventArgs : EventArgs
    {
        public ProgressEventArgs(byte percentDone) => PercentDone = percentDone;

        public byte PercentDone { get; }
    }

    public sealed class SevenZipExtractor : SevenZipBase, IDisposable
    {
        private readonly IArchive archive;

        public SevenZipExtractor(Stream archiveStream) => archive = ArchiveFactory.OpenArchive(archiveStream, new ReaderOptions { LeaveStreamOpen = true });

        /// <summary>
        /// True keeps the archive's sub-folders; false puts every file straight into the folder.
        /// </summary>
        public bool PreserveDirectoryStructure { get; set; } = true;

        public event EventHandler<ProgressEventArgs> Extracting;

        /// <summary>
        /// Writes every file of the archive under the folder, overwriting files already there,
        /// and raises Extracting after each one, the last time with 100.
        /// </summary>
        public void ExtractArchive(string directory)
        {
            Directory.CreateDirectory(directory);
            var entries = archive.Entries.Where(x => !x.IsDirectory).ToList();
            var options = new ExtractionOptions { ExtractFullPath = PreserveDirectoryStructure, Overwrite = true };
            var done = 0;
            void Write(Action write)
            {
                write();
                Extracting?.Invoke(this, new ProgressEventArgs((byte)(++done * 100 / entries.Count)));
            }

            // Solid and 7z archives are read in one pass; the others entry by entry.
            if (archive.IsSolid || archive.Type == ArchiveType.SevenZip)
            {
                using (var reader = archive.ExtractAllEntries())
                {
                    while (reader.MoveToNextEntry())
                    {
                        if (!reader.Entry.IsDirectory)
                            Write(() => reader.WriteEntryToDirectory(directory, options));
                    }
                }
            }
            else
            {
                foreach (var entry in entries)
                    Write(() => entry.WriteToDirectory(directory, options));
            }
            if (entries.Count == 0)
                Extracting?.Invoke(this, new ProgressEventArgs(100));
        }

        public void Dispose() => archive.Dispose();
    }
}
