/*
 * SOAP clients for four adapi-1.0 services, Session, MediaControl, ContentManager and
 * DeviceControl, plus the XML types their messages carry. Each client method passes its
 * in-parameters to SoapHttpClientProtocol.Invoke, which serializes them into a document/literal
 * request and returns the response parts as an object array: index 0 is the return value and later
 * indexes are the out parameters, in declaration order. All clients share AdapiClientProtocol,
 * whose GetWebRequest checks a per-instance flag on every request. IsCustomSoapHttpClientProtocol
 * must be called before a request for that request to use HTTP/1.0 without keep-alive.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

// 
// The adapi-1.0 SOAP clients XmpApi drives, and the message types they exchange, in the shape
// wsdl gives them; the rest of that output is in DeviceReporter.cs. XmpApi.Create moves each
// client's Url to the player's host and port, keeping the path given here.
// 

namespace ZennoLix.Device.Adapi10
{
    /// <summary>
    /// Base of the four clients. Once marked by IsCustomSoapHttpClientProtocol, a client sends
    /// its requests as HTTP/1.0 without keep-alive, as the player transport in Http.cs does.
    /// </summary>
    [DesignerCategory("code")]
    public abstract class AdapiClientProtocol : SoapHttpClientProtocol
    {
        /// <summary>
        /// Serves as the binding namespace, as the prefix of every SOAPAction (Login's action is
        /// Namespace + "/Login") and as the XmlType namespace of the message types, so their
        /// elements match the service's schema.
        /// </summary>
        public const string Namespace = "http://schemas.adfotain.org/adapi-1.0";

        /// <summary>
        /// Starts false and is never reset, so once it is set it holds for the client's lifetime;
        /// GetWebRequest reads it each time a request is built.
        /// </summary>
        private bool m_Custom;

        protected AdapiClientProtocol(string path)
        {
            // Until Url is changed, requests go to port 80 on the local machine, at the path the
            // subclass passes in, such as "/adapi/1.0/Session".
            Url = "http://localhost" + path;
        }

        /// <summary>
        /// Takes effect only for requests created after the call, because the flag is read when
        /// each WebRequest is built; it cannot be turned off again.
        /// </summary>
        public void IsCustomSoapHttpClientProtocol()
        {
            m_Custom = true;
        }

        protected override WebRequest GetWebRequest(Uri uri)
        {
            var request = base.GetWebRequest(uri);
            var http = request as HttpWebRequest;
            // The as-cast yields null when the framework builds something other than an
            // HttpWebRequest, and such a request passes through unchanged. Without the flag, the
            // framework's own defaults for version and keep-alive stay in place.
            if (m_Custom && http != null)
            {
                http.KeepAlive = false;
                http.ProtocolVersion = HttpVersion.Version10;
            }
            return request;
        }
    }

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "SessionBinding", Namespace = Namespace)]
    public class Session : AdapiClientProtocol
    {
        public Session() : base("/adapi/1.0/Session")
        {
        }

        /// <summary>
        /// Every method here uses document/literal wrapped: the request is a single element named
        /// after the method in Namespace, and the parameters are its children.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/Login", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Login()
        {
            // The empty array means the wrapper element has no children. Invoke is synchronous,
            // and a SOAP fault comes back as an exception.
            this.Invoke("Login", new object[0]);
        }

        [SoapDocumentMethod(Namespace + "/Logout", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Logout()
        {
            this.Invoke("Logout", new object[0]);
        }
    }

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "MediaControlBinding", Namespace = Namespace)]
    public class MediaControl : AdapiClientProtocol
    {
        public MediaControl() : base("/adapi/1.0/MediaControl")
        {
        }

        /// <summary>
        /// The parameter elements are Unqualified, so they carry no namespace even though their
        /// wrapper element is in Namespace.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/Play", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Play(
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string target,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string resourceURI,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string options)
        {
            // The array order must match the parameter order of Play, because the serializer maps
            // the values to target, resourceURI and options by position.
            this.Invoke("Play", new object[] { target, resourceURI, options });
        }

        [SoapDocumentMethod(Namespace + "/Stop", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Stop([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string target)
        {
            this.Invoke("Stop", new object[] { target });
        }
    }

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "ContentManagerBinding", Namespace = Namespace)]
    public class ContentManager : AdapiClientProtocol
    {
        public ContentManager() : base("/adapi/1.0/ContentManager")
        {
        }

        [SoapDocumentMethod(Namespace + "/RemoveResource", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void RemoveResource([XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string resourceURI)
        {
            this.Invoke("RemoveResource", new object[] { resourceURI });
        }

        /// <summary>
        /// Reports the objects the filters select, at most maxResults of them (0: no limit);
        /// continueFilter, when the player sends one, picks up where the report stopped.
        /// </summary>
        [SoapDocumentMethod(Namespace + "/FindObject", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("report", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DeviceReport FindObject(
            [XmlElement("filter", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] ObjectFilter[] filter,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] int maxResults,
            [XmlElement("continueFilter", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] out ObjectFilter[] continueFilter)
        {
            // Only in-parameters are sent, so continueFilter is left out of the request array. In
            // the response, results[0] is the report element and results[1] is continueFilter.
            object[] results = this.Invoke("FindObject", new object[] { filter, maxResults });
            continueFilter = (ObjectFilter[])results[1];
            return (DeviceReport)results[0];
        }

        /// <summary>
        /// Announces an object; the player answers with its id and the path the content is then
        /// PUT to (uploadToken).
        /// </summary>
        [SoapDocumentMethod(Namespace + "/CreateObject", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("id", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string CreateObject(
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string resourceURI,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string contentType,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] ulong contentLength,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] DateTime lastModified,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string expires,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string digest,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] DigestAlgorithm digestAlgorithm,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] ulong transferLength,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] string id,
            [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)] out string uploadToken)
        {
            // The nine in-parameters are sent in signature order, and uploadToken, being out, is
            // not sent. In the reply, results[0] is the id element and results[1] is the
            // uploadToken.
            object[] results = this.Invoke("CreateObject", new object[] {
                resourceURI, contentType, contentLength, lastModified, expires, digest, digestAlgorithm, transferLength, id });
            uploadToken = (string)results[1];
            return (string)results[0];
        }
    }

    [DesignerCategory("code")]
    [WebServiceBinding(Name = "DeviceControlBinding", Namespace = Namespace)]
    public class DeviceControl : AdapiClientProtocol
    {
        public DeviceControl() : base("/adapi/1.0/DeviceControl")
        {
        }

        [SoapDocumentMethod(Namespace + "/GetSystemInfo", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("report", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DeviceReport GetSystemInfo()
        {
            // The response has a single part, the report, so only index 0 is read.
            object[] results = this.Invoke("GetSystemInfo", new object[0]);
            return (DeviceReport)results[0];
        }

        [SoapDocumentMethod(Namespace + "/Reboot", RequestNamespace = Namespace, ResponseNamespace = Namespace,
            Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public void Reboot()
        {
            // The call blocks until the empty response arrives; a fault or a transport error is
            // thrown rather than returned.
            this.Invoke("Reboot", new object[0]);
        }
    }

    /// <summary>
    /// The shared return type of FindObject and GetSystemInfo. Because XmlElement is placed on an
    /// array, each player element appears directly under report with no wrapping list element.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class DeviceReport
    {
        [XmlElement("player", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public PlayerReport[] player { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class PlayerReport
    {
        /// <summary>
        /// The serializer leaves either property null when the player omits that element, so
        /// readers must check both.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ContentDirectory contentDirectory { get; set; }

        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SystemInfo systemInfo { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class ContentDirectory
    {
        [XmlElement("objectInfo", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public Object[] objectInfo { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class Configuration
    {
        [XmlElement("userPref", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public UserPref[] userPref { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class UserPref
    {
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public string value { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public class ObjectFilter
    {
        /// <summary>
        /// type is written as an attribute and value as the element text. Inside FindObject a
        /// filter therefore goes out as &lt;filter type="URI"&gt;…&lt;/filter&gt;.
        /// </summary>
        [XmlAttribute]
        public FindFilterType type { get; set; }

        [XmlText]
        public string value { get; set; }
    }

    /// <summary>
    /// Enums serialize by member name, so renaming a member changes the text on the wire;
    /// FindFilterType.URI, for example, is sent as "URI".
    /// </summary>
    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public enum FindFilterType
    {
        ID,
        URI,
        PROTOCOL,
        HOST,
        TYPE,
        STATE,
        IS,
        AFTER,
        BEFORE,
        NOT,
        AND,
        OR,
        CONTINUE
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public enum DigestAlgorithm
    {
        /// <summary>
        /// This is CreateObject's digestAlgorithm argument, sent alongside digest and written as
        /// the member name.
        /// </summary>
        NONE,
        MD5,
        SHA1
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public enum ObjectState
    {
        INCOMPLETE,
        COMPLETE,
        FAILED
    }

    [Serializable]
    [XmlType(Namespace = AdapiClientProtocol.Namespace)]
    public enum PlayInstanceState
    {
        STOPPED,
        PLAYING,
        PAUSED
    }
}
