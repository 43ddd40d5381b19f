// Stand-in for ComponentOne C1.C1Zip (C1ZipFile, C1ZipEntry), which no package registry serves.
// Only the members that ZipFileOperation calls, on System.IO.Compression.
// The password is kept but not applied: the archive that the build writes is a plain zip.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        private readonly List<C1ZipEntry> _entries = new List<C1ZipEntry>();

        public string Password { get; set; }

        public IEnumerable<C1ZipEntry> Entries => _entries;

        public void Open(string fileName)
        {
            Close();
            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    using (Stream stream = entry.Open())
                    {
                        var memory = new MemoryStream();
                        stream.CopyTo(memory);
                        _entries.Add(new C1ZipEntry(entry.FullName, memory.ToArray()));
                    }
                }
            }
        }

        public void Close()
        {
            _entries.Clear();
        }
    }

    public class C1ZipEntry
    {
        private readonly byte[] _data;

        internal C1ZipEntry(string fileName, byte[] data)
        {
            FileName = fileName;
            _data = data;
        }

        public string FileName { get; }

        public Stream OpenReader()
        {
            return new MemoryStream(_data, false);
        }
    }
}
