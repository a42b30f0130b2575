/*
 * XmlSerializer mappings for three XML documents, each with root element "root": a header with
 * nested meta and error fields, a library version reply and an umid reply, the last two carrying a
 * CXmlEntete.
 */
using System.Xml.Serialization;

namespace compagnonMac.libdraravo;

/// <summary>
/// Defaults persist when deserialized XML lacks the matching elements, so such a reply reads as
/// errno -999.
/// </summary>
[XmlRoot(ElementName = "root")]
public class CXmlEnteteJson 
{
    // L'entête
    [XmlElement(ElementName = "meta")] 
    public CXmlEnteteMetaJson enteteMeta { get; set; } = new CXmlEnteteMetaJson();
    
    // Texte de l'erreur
    [XmlElement(ElementName = "error")] 
    public string Error { get; set; } = "Lib non initialisée";
    
    // Numéro de l'erreur
    [XmlElement(ElementName = "errno")] 
    public int Errno { get; set; } = -999;

    /// <summary>
    /// XmlIgnore keeps body out of the XML both ways, so other code must set it.
    /// </summary>
    [XmlIgnore] 
    public string body;
}

[XmlRoot(ElementName = "root")]
public class CXmlVersionLib
{
    /// <summary>
    /// Without XmlElement this maps to an element named entete.
    /// </summary>
    public CXmlEntete entete { get; set; } = new CXmlEntete();
    
    [XmlElement(ElementName = "draravo2version")]
    public string draravo2version { get; set; }

    [XmlElement(ElementName = "ProcessArchitecture")]
    public string ProcessArchitecture { get; set; }

}

[XmlRoot(ElementName = "root")]
public class CXmlUmid
{
    public CXmlEntete entete { get; set; } = new CXmlEntete();

    [XmlElement(ElementName = "umid")]
    public string umid { get; set; } = "";
}
