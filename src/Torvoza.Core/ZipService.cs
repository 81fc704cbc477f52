/*
 * GZip-compresses UTF-8 text to bytes, and rebuilds a DataSet from GZip-compressed XML that
 * carries its schema.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Torvoza.Core
{
    /// <summary>
    /// 压缩传输：文字与数据集 (含结构的 XML) 以 GZip 压缩
    /// </summary>
    public static class ZipService
    {
        public static byte[] CompressFromString(string text)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The GZip stream must be disposed before ms.ToArray, because disposing writes its
                // final block and trailer; without that the bytes would be incomplete.
                using (GZipStream zip = new GZipStream(ms, CompressionMode.Compress))
                {
                    byte[] data = Encoding.UTF8.GetBytes(text);
                    zip.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        public static DataSet DecompressBigData(byte[] data)
        {
            DataSet ds = new DataSet();
            using (GZipStream zip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            {
                // ReadSchema takes the tables, columns and types from the inline schema in the
                // XML.
                ds.ReadXml(zip, XmlReadMode.ReadSchema);
            }
            return ds;
        }
    }
}
