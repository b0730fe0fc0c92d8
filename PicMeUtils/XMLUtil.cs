using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace PicMeUtils
{
    /// <summary>
    /// Objects serialized as XML text to be put inside larger documents.
    /// </summary>
    public static class XMLUtil
    {
        public static string GetXML(object obj, Type type, bool contentOnly)
        {
            return GetXML(obj, type, contentOnly, false);
        }

        /// <summary>
        /// The object as an element named after its type, without xsi/xsd namespaces. contentOnly
        /// leaves out that element and gives only its children, for the caller to wrap;
        /// declaration puts an XML declaration first.
        /// </summary>
        public static string GetXML(object obj, Type type, bool contentOnly, bool declaration)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = !declaration || contentOnly;
            StringWriter text = new StringWriter();
            using (XmlWriter writer = XmlWriter.Create(text, settings))
                new XmlSerializer(type).Serialize(writer, obj, ns);
            if (!contentOnly)
                return text.ToString();
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(text.ToString());
            return doc.DocumentElement.InnerXml;
        }
    }
}
