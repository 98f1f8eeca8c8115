// Stand-in for Foundation.NSData / NSMutableData (Xamarin.iOS): bytes in memory.
using System.IO;
using System.Text;

namespace Foundation
{
    public partial class NSData : NSObject
    {
        internal byte[] bytes = new byte[0];

        public static NSData FromArray(byte[] buffer) => new NSData { bytes = (byte[])buffer.Clone() };

        public static NSData FromFile(string path) => File.Exists(path) ? new NSData { bytes = File.ReadAllBytes(path) } : null;

        public nuint Length => (nuint)bytes.Length;

        public Stream AsStream() => new MemoryStream(bytes, false);

        public byte[] ToArray() => (byte[])bytes.Clone();

        public override string ToString() => Encoding.UTF8.GetString(bytes);
    }

    public partial class NSMutableData : NSData
    {
        public void AppendData(NSData data)
        {
            var all = new byte[bytes.Length + data.bytes.Length];
            bytes.CopyTo(all, 0);
            data.bytes.CopyTo(all, bytes.Length);
            bytes = all;
        }
    }
}
