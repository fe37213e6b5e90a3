/*
 * Parses an update manifest XML into read-only product and version fields. The static LoadFrom
 * overloads pass a path or URI string to the private constructor. The constructor loads the
 * document and drops every product element whose id differs from the requested id, unless that id
 * is Guid.Empty. It then reads the first remaining product's id, name, manufacturer and alternate
 * server, plus the settings of modules named "main". Any load or parse failure reaches LoadFrom's
 * callers as null, so a null check covers every error.
 */
using System;
using System.IO;
using System.Xml;

namespace SAUpdater.FileFormat
   {
      public class UpdateXml
      {
         /// <summary>
         /// Namespace bound to the "ad" prefix in every XPath query below; manifest elements
         /// outside this namespace are not found.
         /// </summary>
         private string c_UpdateXmlNameSpace = @"http://schemas.britedex.org/ame-update-1-0";
         private XmlDocument m_XDoc = null;
         private XmlNamespaceManager m_XmlNs = null;

         #region PUBLIC

         /// <summary>
         /// Passes the URI's original string to XmlReader, which can fetch it remotely. Any
         /// exception is swallowed and reported as null, including a malformed Guid or Version in
         /// the manifest or no matching product.
         /// </summary>
         public static UpdateXml LoadFrom(Uri uri, Guid id)
         {
            try
            {
               return new UpdateXml(uri.OriginalString, id);
            }
            catch
            {
               return null;
            }
         }

         /// <summary>
         /// Returns null without reading when the file is missing; otherwise it behaves like the
         /// URI overload.
         /// </summary>
         public static UpdateXml LoadFrom(FileInfo file, Guid id)
         {
            if (!file.Exists)
            {
               return null;
            }
            try
            {
               return new UpdateXml(file.FullName, id);
            }
            catch
            {
               return null;
            }
         }

         #region Getter

         public Guid ProductId
         {
            get
            {
               return _productId;
            }
         }

         public string ProductName
         {
            get
            {
               return _productName;
            }
         }

         public string Manufacturer
         {
            get
            {
               return _manufacturer;
            }
         }

         public string File
         {
            get
            {
               return _file;
            }
         }

         public Uri OtherDownloadServer
         {
            get
            {
               return _otherDownloadServer;
            }
         }

         public Version Version
         {
            get
            {
               return _version;
            }
         }

         public Version RequiredVersion
         {
            get
            {
               return _requiredVersion;
            }
         }

         public bool ForceUpdateCloud
         {
            get
            {
               return _forceUpdateCloud;
            }
         }

         public bool ForceUpdateLocal
         {
            get
            {
               return _forceUpdateLocal;
            }
         }

         #endregion

         #region 变量

         private Guid _productId = Guid.Empty;

         private string _productName = string.Empty;

         private string _manufacturer = string.Empty;

         private string _file = string.Empty;
         private Uri _otherDownloadServer;

         private Version _version = new Version(0, 0, 0, 0);

         private Version _requiredVersion = new Version(0, 0, 0, 0);

         private bool _forceUpdateCloud;

         private bool _forceUpdateLocal;

         #endregion

         /// <summary>
         /// Used only by createDefaultUpdateInfo; every property keeps its initializer value.
         /// </summary>
         UpdateXml()
         {

         }

         UpdateXml(string path, Guid id)
         {
            m_XDoc = new XmlDocument();
            try
            {
               // DTDs in the manifest are ignored rather than processed or rejected.
               XmlReaderSettings readerSettings = new XmlReaderSettings() { DtdProcessing = DtdProcessing.Ignore };
               using (XmlReader reader = XmlReader.Create(path, readerSettings))
               {
                  m_XDoc.Load(reader);
               }
            }
            catch (Exception ex)
            {
               // Wraps every load error, so a missing file, a network failure and malformed XML
               // all arrive as FileLoadException.
               throw new FileLoadException("Load the XML failed. Error: " + ex.ToString());
            }

            m_XmlNs = new XmlNamespaceManager(m_XDoc.NameTable);
            m_XmlNs.AddNamespace("ad", c_UpdateXmlNameSpace);

            // Guid.Empty disables filtering and keeps all product elements.
            if (id != Guid.Empty)
            {
               int i = 0;
               // The node list is queried again on each pass because a removal changes it, and the
               // index only advances past a kept product. Example with products A, B, A and id A:
               // B is removed, the list becomes A, A, and i stops at 2.
               while (i < m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count)
               {
                  XmlNode xn2 = m_XDoc.SelectNodes("//ad:product", m_XmlNs)[i];
                  // A product without an id attribute, or with an id that is not a valid Guid,
                  // throws here and makes LoadFrom return null.
                  if (new Guid(xn2.Attributes["id"].Value) != id)
                  {
                     xn2.ParentNode.RemoveChild(xn2);
                  }
                  else
                  {
                     i++;
                  }
               }
            }
            if (m_XDoc.SelectNodes("//ad:product", m_XmlNs).Count <= 0)
            {
               throw new XmlException("No match product");
            }

            // After filtering, the first product in document order supplies the id.
            var idVal = m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).Attributes["id"].Value;
            if (idVal != null)
            {
               _productId = new Guid(idVal);
            }

            XmlNode xnode;
            // The path starts with "//", so it searches from the document root rather than only
            // inside the product node; the first productName anywhere in the document is taken.
            xnode = m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).SelectSingleNode("//ad:productName", m_XmlNs);
            if (xnode != null)
            {
               _productName = xnode.InnerText;
            }
            xnode = m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).SelectSingleNode("//ad:manufacturer", m_XmlNs);
            if (xnode != null)
            {
               _manufacturer = xnode.InnerText;
            }
            xnode = m_XDoc.SelectSingleNode("//ad:product", m_XmlNs).SelectSingleNode("//ad:otherDownloadServer", m_XmlNs);
            if (xnode != null)
            {
               // Only an http, https, ftp or ftps style address passes. Anything else leaves
               // OtherDownloadServer null, so the caller keeps the first manifest.
               System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex( 
                  @"^(ht|f)tp(s?)\:\/\/[0-9a-zA-Z]([-.\w]*[0-9a-zA-Z])*(:(0-9)*)*(\/?)([a-zA-Z0-9\-\.\?\,\'\/\\\+&amp;~%\$#_]*)?$",
                  System.Text.RegularExpressions.RegexOptions.IgnoreCase);
               if (reg.IsMatch(xnode.InnerText))
               {
                  _otherDownloadServer = new Uri(xnode.InnerText);
               } 
            }


            // Every module named "main" is applied in document order, so a later one overwrites
            // values read from an earlier one.
            foreach (XmlNode xnode2 in m_XDoc.SelectNodes("//ad:product/ad:update/ad:module", m_XmlNs))
            {
               if (xnode2.Attributes["name"].Value.Equals("main", StringComparison.OrdinalIgnoreCase))
               {
                  xnode = xnode2.SelectSingleNode("ad:file", m_XmlNs);
                  if (xnode != null)
                  {
                     Uri resultUri = null;
                     // A relative file value is resolved against the manifest's own location; for
                     // example "setup.msi" in a manifest at ".../p/update.xml" becomes
                     // ".../p/setup.msi".
                     if (!Uri.TryCreate(xnode.InnerText, UriKind.Absolute, out resultUri))
                     {
                        Uri.TryCreate(new Uri(m_XDoc.BaseURI), xnode.InnerText, out resultUri);
                     }
                     if (resultUri!= null)
                     {
                        _file = resultUri.AbsoluteUri;
                     }
                  }
                  xnode = xnode2.SelectSingleNode("ad:version", m_XmlNs);
                  if (xnode != null)
                  {
                     // Version throws on text such as "1" or "1.x", which again ends in a null
                     // from LoadFrom.
                     _version = new Version(xnode.InnerText);
                  }
                  xnode = xnode2.SelectSingleNode("ad:requiredVersion", m_XmlNs);
                  if (xnode != null)
                  {
                     _requiredVersion = new Version(xnode.InnerText);
                  }
                  xnode = xnode2.SelectSingleNode("ad:forceUpdate", m_XmlNs);
                  if (xnode != null)
                  {
                     // Every forceUpdate element is read in turn, so the last one containing a
                     // cloud or local child decides that flag.
                     XmlNodeList xnList2 = xnode2.SelectNodes("ad:forceUpdate", m_XmlNs);
                     foreach (XmlNode xn in xnList2)
                     {
                        xnode = xn.SelectSingleNode("ad:cloud", m_XmlNs);
                        if (xnode != null)
                        {
                           // The comparison is exact and case-sensitive, so "True" or " true"
                           // yields false.
                           _forceUpdateCloud = xnode.InnerText == "true";
                        }
                        xnode = xn.SelectSingleNode("ad:local", m_XmlNs);
                        if (xnode != null)
                        {
                           _forceUpdateLocal = (xnode.InnerText == "true");
                        }
                     }
                  }
               }
            }
         }
         #endregion

         #region For AME Update


         public static UpdateXml createDefaultUpdateInfo()
         {
            return new UpdateXml();
         }

         #endregion

      }
   }
