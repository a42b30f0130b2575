/*
 * Describes, for XmlSerializer, a reply whose root element is named root. The identifiers and
 * timings are attributes, kept as raw strings with no date parsing. Error and errno are child
 * elements, and the body field is never serialized.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace compagnonMac.libdraravo
{
    /// <summary>
    /// Definit les informations nécessaire à une requète draravo.
    /// </summary>
    [XmlRoot(ElementName = "root")]
    public class CXmlEntete
    {
        [XmlIgnore]
        public string body;

        [XmlAttribute(AttributeName = "idReply")]
        public string IdReply { get; set; }

        [XmlAttribute(AttributeName = "requestDateTime")]
        public string RequestDateTime { get; set; }

        [XmlAttribute(AttributeName = "responseDateTime")]
        public string ResponseDateTime { get; set; }

        [XmlAttribute(AttributeName = "treatmentTime")]
        public string TreatmentTime { get; set; }

        [XmlAttribute(AttributeName = "version")]
        public string Version { get; set; } = "Version";

        [XmlAttribute(AttributeName = "appName")]
        public string AppName { get; set; } = "Nom";

        [XmlAttribute(AttributeName = "requestQuery")]
        public string RequestQuery { get; set; } = "";

        /// <summary>
        /// The serializer runs the constructor first. If the XML has no error or errno element,
        /// these defaults stay in place: Errno stays -999 and Error keeps its fixed message.
        /// </summary>
        [XmlElement(ElementName = "error")]
        public string Error { get; set; } = "Lib non initialisée";

        [XmlElement(ElementName = "errno")]
        public int Errno { get; set; } = -999;
    }
}
