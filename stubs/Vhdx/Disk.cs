// Stand-in for the VHDX disk-format library (DiscUtils.Vhdx), which no registry serves.
// The stand-in Hyper-V host keeps its .vhdx/.avhdx files as raw disk images: the file's bytes are
// the disk's content and its length is the capacity. No VHDX headers, BAT or log are read.
using System.Collections.Generic;
using System.IO;
using DiscUtils.Streams;

namespace DiscUtils.Vhdx
{
    public sealed class Disk : VirtualDisk
    {
        private readonly FileStream _file;
        private SparseStream _content;

        public Disk(string path, FileAccess access)
        {
            FileShare share = access == FileAccess.Read ? FileShare.ReadWrite : FileShare.Read;
            _file = new FileStream(path, FileMode.Open, access, share);
        }

        public override bool CanWrite => _file.CanWrite;

        public override long Capacity => _file.Length;

        public override Geometry? Geometry => DiscUtils.Geometry.FromCapacity(Capacity);

        public override VirtualDiskClass DiskClass => VirtualDiskClass.HardDisk;

        public override SparseStream Content
        {
            get
            {
                if (_content == null)
                {
                    _content = SparseStream.FromStream(_file, Ownership.None);
                }
                return _content;
            }
        }

        public override IEnumerable<VirtualDiskLayer> Layers => new VirtualDiskLayer[0];

        public override VirtualDiskTypeInfo DiskTypeInfo => new VirtualDiskTypeInfo
        {
            Name = "VHDX",
            Variant = "raw",
            CanBeHardDisk = true,
            DeterministicGeometry = true
        };

        public override VirtualDisk CreateDifferencingDisk(DiscFileSystem fileSystem, string path)
        {
            throw new System.NotSupportedException("The VHDX stand-in keeps raw images only; differencing disks are made by the host.");
        }

        public override VirtualDisk CreateDifferencingDisk(string path, bool useAsync)
        {
            throw new System.NotSupportedException("The VHDX stand-in keeps raw images only; differencing disks are made by the host.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _file.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
