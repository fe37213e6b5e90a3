/*
 * Converts objects to and from XML strings, XmlWriter and XmlReader streams, and files using
 * XmlSerializer. Each operation comes in two forms. One builds a new XmlSerializer for T alone.
 * The other takes extra types and goes through GetSerializer, which keeps one serializer per
 * combination of T and extra types in a static cache. SaveAs and Open configure the file writer or
 * reader and then hand off to the stream overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ZennoLix.Sign.Model.Playloops
{
    public class GenericSerializer
    {
        /// <summary>
        /// Keyed by the assembly-qualified names of T and the extra types. It is shared by all
        /// threads, so every access goes through the lock in GetSerializer.
        /// </summary>
        private static readonly Dictionary<string, XmlSerializer> serializerCache = new Dictionary<string, XmlSerializer>();

        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            // Example: T = A with extra types B and C gives "A|B|C" using full assembly-qualified
            // names. A null entry adds an empty segment, and a null or empty array leaves just T's
            // name, so those two share one serializer. Order matters: [B, C] and [C, B] give
            // different keys and two serializers.
            StringBuilder key = new StringBuilder(type.AssemblyQualifiedName);
            if (extraTypes != null)
                foreach (Type extraType in extraTypes)
                    key.Append('|').Append(extraType == null ? string.Empty : extraType.AssemblyQualifiedName);
            string cacheKey = key.ToString();
            // The lookup and the insert happen under one lock, so two threads asking for the same
            // key never both add it, which Dictionary.Add would reject with an exception.
            lock (serializerCache)
            {
                XmlSerializer serializer;
                if (!serializerCache.TryGetValue(cacheKey, out serializer))
                {
                    // Built only on a cache miss; later calls with the same key reuse this
                    // instance.
                    serializer = new XmlSerializer(type, extraTypes);
                    serializerCache.Add(cacheKey, serializer);
                }
                return serializer;
            }
        }

        #region Serialize
        public static string Serialize<T>(T obj)
        {
            StringWriter writer = null;
            try
            {
                // The single-type overloads build a fresh XmlSerializer on each call instead of
                // using the cache.
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                writer = new StringWriter();
                serializer.Serialize(writer, obj);
                writer.Flush();
                return writer.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }
        public static string Serialize<T>(T obj, Type[] extraTypes)
        {
            StringWriter writer = null;
            try
            {
                XmlSerializer serializer = GetSerializer(typeof(T), extraTypes);
                writer = new StringWriter();
                serializer.Serialize(writer, obj);
                writer.Flush();
                return writer.ToString();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }
        public static void Serialize<T>(T obj, XmlWriter writer)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            serializer.Serialize(writer, obj);
        }
        public static void Serialize<T>(T obj, XmlWriter writer, Type[] extraTypes)
        {
            XmlSerializer serializer = GetSerializer(typeof(T), extraTypes);
            serializer.Serialize(writer, obj);
        }
        #endregion

        #region Deserialize
        public static T Deserialize<T>(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            return (T)serializer.Deserialize(reader);
        }
        public static T Deserialize<T>(XmlReader reader, Type[] extraTypes)
        {
            XmlSerializer serializer = GetSerializer(typeof(T), extraTypes);
            return (T)serializer.Deserialize(reader);
        }

        public static T Deserialize<T>(string XML)
        {
            // Null or empty text returns default(T), null for reference types, without parsing.
            // Any other text that is not valid XML for T makes Deserialize throw.
            if ((XML == null) || (XML == string.Empty))
                return default(T);
            StringReader reader = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                reader = new StringReader(XML);
                return (T)serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }
        public static T Deserialize<T>(string XML, Type[] extraTypes)
        {
            if ((XML == null) || (XML == string.Empty))
                return default(T);
            StringReader reader = null;
            try
            {
                XmlSerializer serializer = GetSerializer(typeof(T), extraTypes);
                reader = new StringReader(XML);
                return (T)serializer.Deserialize(reader);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
        }
        #endregion

        #region Save & Read XML

        public static void SaveAs<T>(T Obj, string FileName, Encoding encoding, Type[] extraTypes)
        {
            // An existing file is deleted before writing, and a missing parent directory is
            // created. A bare file name has no directory part, so the directory step is skipped.
            if (File.Exists(FileName))
                File.Delete(FileName);
            string directoryName = Path.GetDirectoryName(FileName);
            if (!string.IsNullOrEmpty(directoryName))
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
                if (!directoryInfo.Exists)
                    directoryInfo.Create();
            }
            // Create an XML document to serialize the object into 
            XmlDocument xmlDocument = new XmlDocument();

            // Output is indented and written in the given encoding, and the file is closed when
            // the writer is disposed. With CheckCharacters off, characters outside the XML
            // character range are written instead of raising an exception.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.Encoding = encoding;
            settings.CloseOutput = true;
            settings.CheckCharacters = false;
            using (XmlWriter writer = XmlWriter.Create(FileName, settings))
            {
                //Serialize the Object into the XML node
                if (extraTypes != null)
                    GenericSerializer.Serialize<T>(Obj, writer, extraTypes);
                else
                    GenericSerializer.Serialize<T>(Obj, writer);
                writer.Flush();
                // Save xml document to file link

                xmlDocument.Save(writer);
            }
        }
        public static void SaveAs<T>(T Obj, string FileName, Type[] extraTypes)
        {
            // The shorter overloads all end here, with UTF-8 when no encoding is given and null
            // extra types when none are given.
            SaveAs<T>(Obj, FileName, Encoding.UTF8, extraTypes);
        }
        public static void SaveAs<T>(T Obj, string FileName, Encoding encoding)
        {
            SaveAs<T>(Obj, FileName, encoding, null);
        }
        public static void SaveAs<T>(T Obj, string FileName)
        {
            SaveAs<T>(Obj, FileName, Encoding.UTF8);
        }

        public static T Open<T>(string FileName, Type[] extraTypes)
        {
            T Obj = default(T);
            // A missing file is not an error: Open returns default(T), which is null for reference
            // types.
            if (File.Exists(FileName))
            {

                XmlReaderSettings settings = new XmlReaderSettings();
                settings.CloseInput = true;
                // Reading also runs with CheckCharacters off, matching the settings SaveAs writes
                // with.
                settings.CheckCharacters = false;
                using (XmlReader reader = XmlReader.Create(FileName, settings))
                {
                    reader.ReadOuterXml();
                    if (extraTypes != null)
                        Obj = GenericSerializer.Deserialize<T>(reader, extraTypes);
                    else
                        Obj = GenericSerializer.Deserialize<T>(reader);
                }
            }
            return Obj;
        }
        public static T Open<T>(string FileName)
        {
            return Open<T>(FileName, null);
        }
        #endregion
    }
}
