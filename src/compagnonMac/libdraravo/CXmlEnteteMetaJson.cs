/*
 * Maps the same identifier, timings, version, application name and query as CXmlEntete, but as
 * child elements of a root named meta rather than as attributes. It has no body, error or errno.
 * Every value is a string, and version, appName and requestQuery keep their defaults when their
 * element is absent.
 */
using System;
using System.Xml.Serialization;

namespace compagnonMac.libdraravo
{
    [XmlRoot(ElementName = "meta")]
    public class CXmlEnteteMetaJson
    {
        [XmlElement(ElementName = "idReply")]
        public string IdReply { get; set; }

        [XmlElement(ElementName = "requestDateTime")]
        public string RequestDateTime { get; set; }

        [XmlElement(ElementName = "responseDateTime")]
        public string ResponseDateTime { get; set; }

        [XmlElement(ElementName = "treatmentTime")]
        public string TreatmentTime { get; set; }

        [XmlElement(ElementName = "version")]
        public string Version { get; set; } = "Version";

        [XmlElement(ElementName = "appName")]
        public string AppName { get; set; } = "Nom";

        [XmlElement(ElementName = "requestQuery")]
        public string RequestQuery { get; set; } = "";
    }
}
