/*
 * Collects static helpers used across the program: parsing yes/no flags, creating and deleting
 * temporary files, guessing a text file's encoding from its first bytes, file size, hash and write
 * checks, base-36 identifiers, input format checks, XmlSerializer file round trips, attribute
 * readers with fallback defaults, DES string encryption and listing enum values. RecycleBin owns
 * TemporaryFile objects by key and deletes them together on Dispose. Id and SmilEventId share one
 * pattern: a static counter hands out values, wraps them modulo 36^8 and renders them in base 36.
 */
using System;
using System.Threading;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Collections.Generic;
using System.Drawing;
using Microsoft.Win32;

namespace ZennoLix.Utility
{
    public class BooleanUtility
    {
        /// <summary>
        /// Matches case-insensitively: "true" or "yes" gives true, while null, "false", "no" and
        /// every other string give false, so an unreadable value reads as false.
        /// </summary>
        public static bool Parse(string str)
        {                        
            if (null == str)
            {
                return false;
            }

            switch (str.ToUpperInvariant())
            {
            case "TRUE":
            case "YES":
            {
                return true;
            }
            case "FALSE":
            case "NO":
            {
                return false;
            }
            }

            return false;
        }
    }

    public class Debug
    {
        private Debug()
        {
        }
        public static void Output(string Message)
        {
        }

        private static Mutex mutex = new Mutex();
    }

    /// <summary>
    /// Maps caller-chosen keys to temporary files, so repeated requests for one key share a single
    /// file; Dispose deletes every file the bin created.
    /// </summary>
    public class RecycleBin : IDisposable
    {

        bool m_Disposed = false;

        object m_Lock = new object();

        /// <summary>
        /// Files owned by this bin, by key; filled only by AutoCreateTempFile and emptied by
        /// _dispose.
        /// </summary>
        Dictionary<string, TemporaryFile> m_RecycledList = new Dictionary<string, TemporaryFile>();

        public RecycleBin()
        {
        }

        /// <summary>
        /// Finalizer path: it only clears the map, because the TemporaryFile objects may already
        /// have been finalized and their own finalizers delete their files.
        /// </summary>
        ~RecycleBin()
        {
            this._dispose(false);
        }

        public void Dispose()
        {
            this._dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Shared by Dispose and the finalizer; m_Disposed turns a second call into a no-op. Files
        /// are disposed only on the Dispose path, where they are still live objects.
        /// </summary>
        private void _dispose(bool disposing)
        {
            if (false == m_Disposed)
            {
                if (disposing)
                {
                    foreach(KeyValuePair<string, TemporaryFile> temp in m_RecycledList)
                    {
                        temp.Value.Dispose();
                    }
                }
                m_RecycledList.Clear();
            }
            m_Disposed = true;
        }

        /// <summary>
        /// Creates an empty temp file on first use of a key; later calls with the same key return
        /// that same TemporaryFile. A call after Dispose starts a new file in the cleared map.
        /// </summary>
        public TemporaryFile AutoCreateTempFile(string key)
        {
            if (false == m_RecycledList.ContainsKey(key))
            {
                lock(m_Lock)
                {
                    m_RecycledList.Add(key, new TemporaryFile());
                }
            }
            return m_RecycledList[key];
        }
    }

    /// <summary>
    /// Wraps one file from Path.GetTempFileName, which creates an empty, uniquely named file at
    /// once; Dispose or the finalizer deletes it if it still exists.
    /// </summary>
    public class TemporaryFile
        : IDisposable
    {
        bool m_Disposed = false;

        FileInfo m_File;

        public string FullName
        {
            get
            {
                return m_File.FullName;
            }
        }

        public TemporaryFile()
        {
            // GetTempFileName creates the file on disk here, so Open(FileMode.Open) works right
            // after construction.
            m_File = new FileInfo(Path.GetTempFileName());
        }

        ~TemporaryFile()
        {
            this._dispose(false);
        }

        public void Dispose()
        {
            this._dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs the delete on both the Dispose and finalizer paths; m_Disposed is set even when the
        /// delete failed, so a failed delete is not tried again.
        /// </summary>
        private void _dispose(bool disposing)
        {
            if (false == m_Disposed)
            {
                // A locked file is left behind: an IOException on the finalizer thread would end
                // the process.
                try
                {
                    if (m_File.Exists)
                    {
                        m_File.Delete();
                    }
                }
                catch (IOException)
                {
                }
            }
            m_Disposed = true;
        }

        /// <summary>
        /// The caller owns the returned stream and has to close it before Dispose, or the delete
        /// hits the open file and the file stays.
        /// </summary>
        public FileStream Open(FileMode mode)
        {
            return m_File.Open(mode);
        }
    }

    /// <summary>
    /// Guesses a text file's encoding: a BOM at the start wins, and otherwise a scan of the first
    /// bytes picks ASCII, UTF-8 or the system default code page.
    /// </summary>
    public class TextFile
    {
        /// <summary>
        /// One BOM signature paired with the Encoding it signals.
        /// </summary>
        private class Bom
        {
            byte[] _header;
            Encoding _encoding;

            public byte[] Header
            {
                get
                {
                    return this._header;
                }
            }

            public int Length
            {
                get
                {
                    return this._header.Length;
                }
            }

            public Encoding Encoding
            {
                get
                {
                    return this._encoding;
                }
            }

            public Bom(Encoding encoding, byte[] header)
            {
                this._encoding = encoding;
                this._header = header;
            }
            
            /// <summary>
            /// Match unicode BOM (Byte Order Mark) at the beginning of a file
            /// </summary>
            /// <param name="buf"></param>
            /// <param name="buf_len"></param>
            /// <returns></returns>
            public bool Match(byte[] buf, int buf_len)
            {
                // buf_len is the count of bytes actually read; a file shorter than the header, or
                // a buf_len beyond the array, can't match.
                if (null == buf || buf.Length < buf_len || buf_len < this.Length)
                {
                    return false;
                }

                for (int i = 0; i < this.Length; i ++)
                {
                    if (buf[i] != this.Header[i])
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private TextFile()
        {
        }

        /// <summary>
        /// Only the first 32767 bytes are examined, so a file whose first non-ASCII byte lies past
        /// them is reported as ASCII.
        /// </summary>
        private const int c_DetectBufferSize = 32767;

        /// 定义支持的编码头部
        private static Bom[] c_Boms =
        {
            new Bom(Encoding.UTF8, new byte[]{ 0xEF, 0xBB, 0xBF }),     //UTF8 with BOM
            new Bom(Encoding.BigEndianUnicode, new byte[]{ 0xFE, 0xFF }),
            new Bom(Encoding.UTF32, new byte[]{ 0xFF, 0xFE, 0x00, 0x00 }),
            new Bom(Encoding.Unicode, new byte[]{ 0xFF, 0xFE })
        };

        /// <summary>
        /// Examines bytes from beginning of file to detect file encoding
        /// </summary>
        /// <param name="stream">A file stream.</param>
        /// <returns>A stream reader with encode detection (encoding of the stream) provided.</returns>
        public static StreamReader StreamReaderWithEncodingDetection(FileStream stream)
        {
            // Detection rewinds the stream to offset 0, so the reader starts at the file's
            // beginning whatever the stream's earlier position was.
            return new StreamReader(stream, _encoding_detect(stream));
        }

        /// <summary>
        /// Examines bytes from beginning of file to detect file encoding
        /// </summary>
        /// <param name="file">Given a FileInfo. If the file does not exist, FileNotFoundException is thrown.</param>
        /// <returns>Encoding of the stream. Encoding.ACII is returned if inspects all bytes as 7-bit values.</returns>
        public static Encoding EncodingDetection(FileInfo file)
        {
            // Opens the file read-only and closes it after detection; a missing file makes
            // OpenRead throw FileNotFoundException.
            using(FileStream fs = file.OpenRead())
            {
                return _encoding_detect(fs);
            }
        }

        /// <summary>
        /// Reads one buffer from offset 0, then seeks back to 0, leaving the stream at its start
        /// rather than where it was.
        /// </summary>
        private static Encoding _encoding_detect(FileStream fs)
        {
            int buf_len = 0;
            byte[] buf = new byte[c_DetectBufferSize];
            long pos = fs.Position;

            fs.Seek(0, SeekOrigin.Begin);

            // Read may return fewer bytes than requested, e.g. 10 for a 10-byte file; buf_len
            // carries that count so stale buffer bytes are ignored.
            buf_len = fs.Read(buf, 0, c_DetectBufferSize);
            fs.Seek(0, SeekOrigin.Begin);

            //--- Unicode BOM ---
            foreach (Bom bom in c_Boms)
            {
                // The first match in c_Boms order wins; UTF-32 LE (FF FE 00 00) is listed before
                // UTF-16 LE (FF FE), so a UTF-32 file isn't taken for UTF-16.
                if (bom.Match(buf, buf_len))
                {
                    return bom.Encoding;
                }
            }
            // No BOM matched: fall back to scanning the bytes themselves.
            return _utf8cookie_utf7_ansi(buf, buf_len);
        }

        /// <summary>
        /// Walks the buffer as UTF-8. All bytes below 0x80 with no zero byte gives ASCII;
        /// well-formed multi-byte sequences give UTF-8; a zero byte, stray continuation byte, bad
        /// lead byte or malformed sequence gives Encoding.Default. Example: C3 A9 passes as a
        /// two-byte sequence and yields UTF8, while E9 followed by 0x73 fails the continuation
        /// check and yields Default.
        /// </summary>
        private static Encoding _utf8cookie_utf7_ansi(byte[] buf, int len)
        {
            bool ascii_cookie = true;
            bool utf8_cookie = true;
            int pos = 0;
            while(pos < len)
            {
                byte c = buf[pos];
                // A zero byte rules out both ASCII and UTF-8 text, as in UTF-16 without a BOM, so
                // Default is returned.
                if (0 == c)
                {
                    ascii_cookie = false;
                    utf8_cookie = false;
                    break;
                }
                else if (c < 0x80)
                {
                    ++pos;
                }
                else if (c < 0xC0)
                {
                    // 10xxxxxx
                    // Should not happen in the first byte
                    ascii_cookie = false;
                    utf8_cookie = false;
                    break;
                }
                else if (c < 0xE0)
                {
                    // 110xxxxx
                    ascii_cookie = false;
                    // A lead byte at the very end of the buffer has no room for its continuation;
                    // the scan stops with utf8_cookie still true, so a sequence cut by the buffer
                    // limit doesn't count against UTF-8.
                    if (pos >= len - 1)
                    {
                        break;  // not enough bytes to analyse. consider it to be a successful analyse.
                    }
                    // Rejects lead byte 0xC0, whose low five bits are zero, and requires the
                    // second byte to match 10xxxxxx.
                    if (0 == (c & 0x01F) ||     // 11000001 MUST NOT be used as multi-byte sequence
                        0x80 != (buf[pos+1] & 0xC0)    // NEXT 10xxxxxx
                        )
                    {
                        utf8_cookie = false;
                        break;
                    }
                    pos += 2;
                }
                else if (c < 0xF0)
                {
                    // 1110xxxx
                    ascii_cookie = false;
                    if (pos >= len - 2)
                    {
                        break;  // not enough bytes to analyse. consider it to be a successful analyse.
                    }
                    // Rejects E0 followed by a byte below A0, an overlong three-byte form, and
                    // checks that both following bytes are continuation bytes.
                    if ((0xE0 == c && buf[pos+1] < 0xA0) || 
                        0x80 != (buf[pos+1] & 0xC0) || 
                        0x80 != (buf[pos+2] & 0xC0))
                    {
                        utf8_cookie = false;
                        break;
                    }
                    pos += 3;
                }
                else if (c < 0xF5)
                {
                    // 11110xxx
                    ascii_cookie = false;
                    if (pos >= len - 3)
                    {
                        break;  // not enough bytes to analyse. consider it to be a successful analyse.
                    }
                    // F0 with a second byte below 90 is overlong and F4 with 90 or higher would
                    // pass U+10FFFF; both are rejected, as are missing continuation bytes.
                    if ((0xF0 == c && buf[pos+1] < 0x90) ||
                        (0xF4 == c && buf[pos+1] >= 0x90) ||
                        0x80 != (buf[pos+1] & 0xC0) ||
                        0x80 != (buf[pos+2] & 0xC0) ||
                        0x80 != (buf[pos+3] & 0xC0))
                    {
                        utf8_cookie = false;
                        break;
                    }
                    pos += 4;
                }
                else
                {
                    // Lead bytes F5 to FF never begin valid UTF-8.
                    ascii_cookie = false;
                    utf8_cookie = false;
                    break;
                }
            }

            // Pure 7-bit text is also valid UTF-8; testing ASCII first makes it report as ASCII.
            if (ascii_cookie)
            {
                return Encoding.ASCII;
            }
            else if (utf8_cookie)
            {
                return Encoding.UTF8;
            }
            return Encoding.Default;
        }
    }

    /// <summary>
    /// Static file helpers that treat a missing file as size 0 or an empty hash instead of
    /// throwing.
    /// </summary>
    public class File
    {
        private File()
        {
        }

        /// <summary>
        /// Returns 0 both for a missing file and for an empty one.
        /// </summary>
        public static long Size(string file)
        {
            FileInfo info = new FileInfo(file);

            if (false == info.Exists)
            {
                return 0L;
            }

            return info.Length;
        }

        /// <summary>
        /// Hashes the whole file into 32 lowercase hex characters, two per hash byte from "x2"; a
        /// missing file gives an empty string.
        /// </summary>
        public static string MD5(string file)
        {
            FileInfo info = new FileInfo(file);
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            byte[] hash =  null;

            if (false == info.Exists)
            {
                return string.Empty;
            }

            using(FileStream s = info.OpenRead())
            {
                hash = md5.ComputeHash(s);
            }
            
            StringBuilder sb = new StringBuilder();
            foreach(byte b in hash)
            {
                sb.Append(b.ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tests writability by creating a randomly named file with CreateNew and deleting it; any
        /// exception, such as access denied, reports false. Refresh is needed because DirectoryInfo
        /// caches Exists from an earlier query.
        /// </summary>
        public static bool IsWritableDir(DirectoryInfo dir)
        {
            if (null == dir)
            {
                return false;
            }
            dir.Refresh();

            if (false == dir.Exists)
            {
                return false;
            }

            try
            {
                FileInfo info = new FileInfo(
                    Path.Combine(dir.FullName, Path.GetRandomFileName())
                );

                info.Open(FileMode.CreateNew).Close();
                info.Delete();

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// A missing file is reported as "0 Byte".
        /// </summary>
        public static string HumanReadableSizeString(FileInfo info)
        {
            return File.HumanReadableSizeString( info.Exists ? info.Length : 0L ); 
        }

        public static string HumanReadableSizeString(string path)
        {
            return File.HumanReadableSizeString( File.Size(path) );
        }

        static string[] c_UnitStrings = {"Byte", "KB", "MB", "GB", "TB"};


        /// <summary>
        /// Shifts right by 10, a division by 1024, while the quotient stays above zero, truncating
        /// each step. For 1536: 1536 &gt;&gt; 10 = 1, so size becomes 1 and u 1; 1 &gt;&gt; 10 = 0
        /// ends the loop, giving "1 KB". Values below 1024 stay in bytes, e.g. 500 gives "500
        /// Byte".
        /// </summary>
        public static string HumanReadableSizeString(long s)
        {
            int u = 0;
            long size = s;

            while ((s >>= 10) > 0 && u < c_UnitStrings.Length)
            {
                size = s;
                ++ u;
            }
            
            return size.ToString(CultureInfo.InvariantCulture) + " " + File.c_UnitStrings[u];
        }

        /// <summary>
        /// Case-insensitive test of the file's extension against a semicolon-separated filter; each
        /// token may carry a leading "*" and ".", so "*.jpg;PNG" matches "a.JPG" and "b.png". A
        /// file without an extension never matches, and empty tokens, such as one after a trailing
        /// ";", are skipped.
        /// </summary>
        public static bool IsExtensionInclude(string filter, string file)
        {
            // GetExtension of "a.tar.gz" is ".gz", so only the last extension is compared.
            string ext = Path.GetExtension(file).ToUpperInvariant().TrimStart(new char[]{'.'});
            if (ext.Length <= 0)
            {
                return false;
            }

                    
            string[] exts = filter.ToUpperInvariant().Split(new char[]{';'});

            foreach(string token in exts)
            {
                string tok = token;
                // remove *.
                tok = tok.TrimStart(new char[]{'*'});
                // remove .
                tok = tok.TrimStart(new char[]{'.'});

                if (tok.Length > 0)
                {
                    if (ext.Equals(tok))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Builds event ids from a process-wide counter seeded with the current UTC file time; ToString
    /// adds a leading "A" and a fresh GUID fragment, so two ToString calls on one instance give
    /// different strings.
    /// </summary>
    public class SmilEventId
    {
        private SmilEventId(long value)
        {
            /// 記住目前的 id
            if (g_SmilID < value)
            {
                g_SmilID = value;
            }

            /// 確認是否超過最大值
            if (g_SmilID > Id.C_MaxValue)
            {
                // A current file time is far above C_MaxValue, so the first New reduces the
                // counter modulo 36^8 and later ids count up from there.
                g_SmilID = g_SmilID % Id.C_MaxValue;
            }

            /// 以 id 為 id 然後再加上 1
            this.m_Value = g_SmilID ++;
        }

        private static long g_SmilID = System.DateTime.Now.ToFileTimeUtc();

        private long m_Value;

        /// <summary>
        /// Passing 0 never raises the counter, so each call just takes the next counter value.
        /// </summary>
        public static SmilEventId New()
        {
            return new SmilEventId(0);
        }

        /// <summary>
        /// Writes the value in base 36, left-padded with '0' to at least 8 characters, then
        /// prefixes "A" and appends the first hyphen-separated group of a new GUID, 8 hex
        /// characters. Below 36^8 the result is "A", 8 base-36 digits and 8 hex digits.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str = new StringBuilder();

            long v = this.m_Value;
            while (v > 0 || str.Length < 8)
            {
                long r = v % 36;
                v = (v - r) / 36;

                if (r < 10)
                    str.Insert(0, (char) (r + 0x30));
                else
                    str.Insert(0, (char) (r - 10 + 0x41));
            }

            string temp = System.Guid.NewGuid().ToString();
            int pos = temp.IndexOf('-');
            string subitem = temp.Substring(0, pos);
            return "A" + str.ToString() + subitem;
        }
    }

    /// <summary>
    /// Short base-36 ids from a process-wide counter that starts at 0, or from a time or a GUID;
    /// equality and hashing compare only the numeric value.
    /// </summary>
    public class Id
    {
        /// <summary>
        /// 36^8 = 2,821,109,907,456, the count of values that fit in 8 base-36 digits; counter
        /// values above it wrap modulo this.
        /// </summary>
        public static readonly long C_MaxValue = (long)Math.Pow(36, 8);

        /// <summary>
        /// A value above the counter first raises the counter to it; then the id takes the counter
        /// and the counter advances. Example: counter at 5, New() gives 5 and leaves 6.
        /// </summary>
        private Id(long value)
        {
            /// 記住目前的 id
            if (g_Next < value)
            {
                g_Next = value;
            }

            /// 確認是否超過最大值
            if (g_Next > Id.C_MaxValue)
            {
                g_Next = g_Next % Id.C_MaxValue;
            }

            /// 以 id 為 id 然後再加上 1
            this.m_Value = g_Next ++;
        }

        /// <summary>
        /// Doesn't touch the counter: the GUID's 32-bit hash code, made non-negative, becomes the
        /// value. That is at most 2^31, far below C_MaxValue, so the modulo never changes it.
        /// </summary>
        private Id(System.Guid id)
        {
            long value = Math.Abs( Convert.ToInt64(id.GetHashCode()) );
            if (value > C_MaxValue)
            {
                value = value % Id.C_MaxValue;
            }
            m_Value = value;
        }

        private const short c_ShortDigit = 4;
        private const short c_MaxDigit = 8;
        private static long g_Next = 0;
        private long m_Value;

        public static Id New()
        {
            return new Id(0);
        }

        /// <summary>
        /// Ticks are 100 ns, so dividing by 10000 gives milliseconds; any current time exceeds
        /// C_MaxValue in milliseconds (about 89 years), so the value gets wrapped.
        /// </summary>
        public static Id NewFromTime()
        {
            return new Id(System.DateTime.Now.Ticks / 10000);
        }

        public static Id NewFromTime(DateTime time)
        {
            return new Id(time.Ticks / 10000);
        }

        public static Id NewFromGuid(System.Guid id)
        {
            return new Id(id);
        }

        /// <summary>
        /// Base-36 digits padded to at least 4 characters. Example: 1295 = 35*36 + 35 gives "ZZ",
        /// padded to "00ZZ"; 0 gives "0000"; values of 36^4 = 1,679,616 or more give longer
        /// strings.
        /// </summary>
        public override string ToString()
        {
            StringBuilder str;
            long v = this.m_Value;
            str = new StringBuilder();

            while (v > 0 || str.Length < c_ShortDigit)
            {
                long r = v % 36;
                v = (v - r)/36;
                

                // 0x30 is '0' and 0x41 is 'A', so remainders 10 to 35 become 'A' to 'Z'.
                if (r < 10)
                    str.Insert(0, (char) (r + 0x30));
                else
                    str.Insert(0, (char) (r - 10 + 0x41));
            }

            return str.ToString();
        }

        /// To resolve Warning
        ///
        public override int GetHashCode()
        {
            return this.m_Value.GetHashCode();
        }

        /// <summary>
        /// Ids with the same numeric value are equal however each was created; GetHashCode hashes
        /// that same value, so Ids work as dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            Id id = obj as Id;
            if (null == id) {
                return false;
            }
            return this.m_Value.Equals(id.m_Value);
        }
    }

    public class StringCheck
    {
        private StringCheck()
        {
        }

        public static bool IsIPString(string IP)
        {
            System.Text.RegularExpressions.Regex r = 
                new System.Text.RegularExpressions.Regex(
                    @"^([1-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])(\.([0-9]|[1-9][0-9]|1[0-9][0-9]|2[0-4][0-9]|25[0-5])){3}$"
                );
            if (IP == "")
            {
                return false;
            }
            return r.IsMatch(IP);
        }

        /// <summary>
        /// Zero to eight ASCII letters or digits; the empty string matches.
        /// </summary>
        public static bool IsPasswordString(string Password)
        {
            Match m = Regex.Match( Password, @"^[0-9a-zA-Z]{0,8}$" );
            return m.Success;
        }

        public static bool IsHttpUrl(string Url)
        {
            Match m = Regex.Match( Url, @"^(http|https):\/\/(.+@)?([a-zA-Z0-9-]+\.)+[a-zA-Z0-9-]+(:[0-9]+)?(\/[^\/]+)*\/?$" );
            return m.Success;
        }
    }

    /// <summary>
    /// Writes objects to XML files through XmlSerializer and reads XmlNode attributes, turning
    /// missing or unparsable values into defaults instead of exceptions.
    /// </summary>
    public class Xml
    {
        private Xml()
        {
        }

        /// <summary>
        /// With no map, _to_xml registers only an empty prefix with an empty namespace, which keeps
        /// XmlSerializer from adding its default xsi and xsd declarations to the root.
        /// </summary>
        public static void SerializeToXml(object obj, string file)
        {
            Xml._to_xml(obj, file, null, null);
        }

        /// <summary>
        /// Makes nameSpace the default namespace by pairing it with the empty prefix.
        /// </summary>
        public static void SerializeToXml(object obj, string file, string nameSpace)
        {
            Xml.SerializeToXml(obj, file, new string[] {"", nameSpace}, null);
        }

        /// <summary>
        /// prefixNsPairs is read as prefix, namespace, prefix, namespace; an odd trailing entry is
        /// ignored and a repeated prefix makes Dictionary.Add throw ArgumentException.
        /// </summary>
        public static void SerializeToXml(object obj, string file, string[] prefixNsPairs, string[] comments)
        {
            //
            // Create an empty map. To prevent it missing element characteristically with W3
            //   http://www.w3.org/TR/2000/WD-xml-c14n-20000119#def-visibly-utilized
            // 
            Dictionary<string, string> prefixNsMap = new Dictionary<string, string>();
            for (int i = 0; i + 1 < prefixNsPairs.GetLength(0); i += 2)
            {
                prefixNsMap.Add(prefixNsPairs[i], prefixNsPairs[i+1]);
            }
            Xml._to_xml(obj, file, prefixNsMap, comments);
        }

        /// <summary>
        /// FileMode.Create replaces any existing file; output is indented with four spaces and
        /// encoded as UTF-8 without a BOM.
        /// </summary>
        private static void _to_xml(object obj, string file, Dictionary<string, string> prefixNsMap, string[] comments)
        {
            FileInfo file_info = new FileInfo(file);
            using (FileStream stream = 
                file_info.Open(FileMode.Create, FileAccess.Write))
            {
                XmlSerializerNamespaces xsn = new XmlSerializerNamespaces();

                //
                // Create an empty map. To prevent it missing element characteristically with W3
                //   http://www.w3.org/TR/2000/WD-xml-c14n-20000119#def-visibly-utilized
                // 
                if (null != prefixNsMap)
                {
                    foreach (KeyValuePair<string, string> i in prefixNsMap)
                    {
                        xsn.Add(i.Key, i.Value);
                    }
                }
                else
                {
                    xsn.Add("", "");
                }

                XmlSerializer xs = new XmlSerializer(obj.GetType());

                XmlWriterSettings xws = new XmlWriterSettings();

                xws.Indent = true;
                xws.IndentChars = "    ";

                xws.Encoding = new UTF8Encoding(false);

                using(XmlWriter w = XmlWriter.Create(stream, xws))
                {
                    // Comments go out before Serialize writes the root, so they sit ahead of the
                    // root element.
                    if (null != comments)
                    {
                        foreach(string c in comments)
                        {
                            w.WriteComment(c);
                        }
                    }
                    xs.Serialize(w, obj, xsn);
                }
            }
        }

        /// <summary>
        /// Any failure, whether a missing file, malformed XML or a type mismatch, returns null
        /// instead of throwing, so callers must check for null.
        /// </summary>
        public static object DeserializeToObject(Type type, FileInfo file)
        {
            try
            {
                using (FileStream stream = file.OpenRead())
                {
                    XmlSerializer xs = new XmlSerializer(type);
                    return xs.Deserialize(stream);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An attribute that is present but empty also yields strDefault, since the lookup returns
        /// empty in both cases.
        /// </summary>
        public static string GetXmlNodeAttributeString(XmlNode xnode, string name, string strDefault)
        {
            string tstr = Xml.GetXmlNodeAttributeString(xnode, name);
            if (tstr != string.Empty)
            {
                return tstr;
            }
            else
            {
                return strDefault;
            }
        }

        /// <summary>
        /// A missing attribute, a null node or any other exception gives string.Empty, never null.
        /// </summary>
        public static string GetXmlNodeAttributeString(XmlNode xnode, string name)
        {
            string tstr = string.Empty;
            try
            {
                if (xnode.Attributes[name] != null)
                {
                    tstr = xnode.Attributes[name].Value;
                }
            }
            catch
            {
                tstr = string.Empty;
            }

            return tstr;
        }

        /// <summary>
        /// Accepts an integer with an optional trailing 's' in either case: "5s", "5S" and "5" all
        /// give 5. A missing attribute keeps defaultDuration, and "1.5s" or "5ms" fail Int32.Parse
        /// and fall back to it too.
        /// </summary>
        public static int GetXmlNodeAttributeDuration(XmlNode xnode, string dur_tag, int defaultDuration)
        {
            try
            {
                string t = Xml.GetXmlNodeAttributeString(xnode, dur_tag);
                int value = defaultDuration;

                if (t.Length > 0)
                {
                    if (t.ToLower()[t.Length-1] == 's')
                    {
                        t = t.Substring(0, t.Length-1);
                    }
                    value = Int32.Parse(t);
                }
                return value;
            }
            catch
            {
                return defaultDuration;
            }
        }

        /// <summary>
        /// A missing attribute reaches Int32.Parse as "" and throws, which the catch turns into
        /// defaultInt.
        /// </summary>
        public static int GetXmlNodeAttributeInteger(XmlNode xnode, string tag, int defaultInt)
        {
            try
            {
                return Int32.Parse( Xml.GetXmlNodeAttributeString(xnode, tag) );
            }
            catch
            {
                return defaultInt;
            }
        }

        /// <summary>
        /// Accepts HTML color forms such as "#FF0000" or a color name; parse errors yield
        /// defaultColor.
        /// </summary>
        public static Color GetXmlNodeAttributeColor(XmlNode xnode, string tag, Color defaultColor)
        {
            try
            {
                return ColorTranslator.FromHtml( Xml.GetXmlNodeAttributeString(xnode, tag) );
            }
            catch
            {
                return defaultColor;
            }
        }

        /// <summary>
        /// Enum.Parse takes a case-sensitive member name or a numeric string; empty or unknown text
        /// gives defaultEnumValue. The result is boxed, so callers cast it to enumType.
        /// </summary>
        public static object GetXmlNodeAttributeEnumeration(XmlNode xnode, string tag, Type enumType, object defaultEnumValue)
        {
            try
            {
                return Enum.Parse(enumType, Xml.GetXmlNodeAttributeString(xnode, tag));
            }
            catch
            {
                return defaultEnumValue;
            }
        }

        /// <summary>
        /// Missing or malformed text gives Guid.Empty, which therefore also stands for "no id".
        /// </summary>
        public static Guid GetXmlNodeAttributeGuid(XmlNode xnode, string tag)
        {
            try
            {
                return new Guid(Xml.GetXmlNodeAttributeString(xnode, tag));
            }
            catch
            {
                return System.Guid.Empty;
            }
        }

        /// <summary>
        /// Same rules as BooleanUtility.Parse: "true" or "yes" in any case give true; missing or
        /// other text gives false.
        /// </summary>
        public static bool GetXmlNodeAttributeBoolean(XmlNode xnode, string tag)
        {            
            switch (Xml.GetXmlNodeAttributeString(xnode, tag).ToUpperInvariant())
            {
            case "TRUE":
            case "YES":
                {
                    return true;
                }
            case "FALSE":
            case "NO":
            default:
                {
                    return false;
                }
            }

        }

        /// <summary>
        /// A trailing "%" divides the number by 100: "50%" gives 0.5, and "1,234.5" gives 1234.5
        /// under the invariant culture. A lone "%" isn't stripped, fails to parse and yields
        /// defaultDouble, as a missing attribute does.
        /// </summary>
        public static double GetXmlNodeAttributeDouble(XmlNode xnode, string tag, double defaultDouble)
        {
            string strValue = Xml.GetXmlNodeAttributeString(xnode, tag);
            bool percentage = strValue.EndsWith("%");

            if (percentage && strValue.Length > 1)
            {
                strValue = strValue.Substring(0, strValue.Length - 1);
            }

            double value = defaultDouble;

            if (double.TryParse(strValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value))
            {
                if (percentage)
                {
                    value /= 100;
                }
                return value;
            }
            else
            {
                return defaultDouble;
            }
        }

        /// <summary>
        /// With XmlResolver null, the load fetches no external DTDs or entities. Returns the
        /// attribute of the first node matching xpath; other load errors, such as a missing file,
        /// propagate.
        /// </summary>
        public static string QuickGetSingleNodeAttribute(string file, string xpath, string attr)
        {
            try
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(file);
                return xdoc.SelectSingleNode(xpath).Attributes[attr].Value;
            }
            catch (Exception e)
            {
                // No matching node, or a node without the attribute, gives an empty string too.
                if (e is XmlException || e is XPathException || e is NullReferenceException)
                {
                    return string.Empty;
                }
                throw;
            }
        }

        /// <summary>
        /// Collects the attribute from every node matching xpath, skipping nodes that lack it, so
        /// the array can be shorter than the node count; malformed XML or a bad xpath gives an
        /// empty array, while file errors propagate.
        /// </summary>
        public static string[] QuickGetNodesAttribute(string file, string xpath, string attr)
        {
            try
            {
                List<string> r = new List<string>();
                XmlDocument xdoc = new XmlDocument();
                xdoc.XmlResolver = null;
                xdoc.Load(file);

                foreach(XmlNode n in xdoc.SelectNodes(xpath))
                {
                    try
                    {
                        r.Add(n.Attributes[attr].Value);
                    }
                    catch
                    {
                    }
                }

                return r.ToArray();
            }
            catch (Exception e)
            {
                if (e is XmlException || e is XPathException)
                {
                    return new List<string>().ToArray();
                }
                throw;
            }
        }
    }
    /// <summary>
    /// DES with a fixed key and IV taken from the constants' UTF-8 bytes, which must come to 8
    /// bytes each; both directions use the same pair, so
    /// DESDecryptFromBase64(DESEncryptToBase64(s)) returns s.
    /// </summary>
    public class Cipher
    {
        private const string c_DESKey = "<DESKEY>";
        private const string c_DESIv = "<DES_IV>";

        private Cipher()
        {
        }

        /// <summary>
        /// Null gives an empty string rather than ciphertext. The provider's default CBC mode with
        /// PKCS7 padding makes the output whole 8-byte blocks: a 5-byte input gives 8 bytes, 12
        /// Base64 characters, and an 8-byte input gives 16.
        /// </summary>
        public static string DESEncryptToBase64(string input)
        {
            if (input == null)
            {
                return string.Empty;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using(ICryptoTransform encryptor = des.CreateEncryptor(Encoding.UTF8.GetBytes(c_DESKey), Encoding.UTF8.GetBytes(c_DESIv)))
            {
                byte[] input_buf = Encoding.UTF8.GetBytes(input);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input_buf, 0, input_buf.Length));
            }
        }

        /// <summary>
        /// Bad Base64 throws FormatException, and ciphertext not made with this key and IV
        /// typically fails padding removal with CryptographicException; neither is caught here.
        /// </summary>
        public static string DESDecryptFromBase64(string base64)
        {
            if (base64 == null)
            {
                return string.Empty;
            }
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            using(ICryptoTransform decryptor = des.CreateDecryptor(Encoding.UTF8.GetBytes(c_DESKey), Encoding.UTF8.GetBytes(c_DESIv)))
            {
                byte[] input_buf = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input_buf, 0, input_buf.Length));
            }
        }
    }

    /// <summary>
    /// Lists an enum's values as a typed array.
    /// </summary>
    public class Enumeration
    {
        private Enumeration()
        {
        }

        /// <summary>
        /// Usage  Type[] types = Enumeration.ToArray<Type>(); 
        /// </summary>
        public static T[] ToArray<T>()
        {
            // Each value is cast to int in the loop and re-parsed from its number, so T must be an
            // enum whose underlying type is int; other underlying types throw InvalidCastException
            // at the foreach.
            Type enumType = typeof(T);

            if (enumType.BaseType != typeof(Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            Array values = Enum.GetValues(enumType);

            List<T> valueList = new List<T>(values.Length);
            foreach (int val in values)
            {
                valueList.Add( (T)Enum.Parse(enumType, val.ToString()) );
            }

            return valueList.ToArray();
        }
        
    }
}
