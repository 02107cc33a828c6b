using System;

namespace LanraVia
{
    /// <summary>
    /// A file or database as the lists show it; sorted by name.
    /// </summary>
    public class FileObject : IComparable<FileObject>
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public long Size { get; set; }
        public DateTime Modified { get; set; }
        public string Info { get; set; }

        public int CompareTo(FileObject other)
        {
            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
