/*
 * Defines XML-serializable types for a release catalogue: a ListeReleases root element with os and
 * url attributes holding a sequence of Release elements, each describing one release through
 * version, date, osmin, osmax, lien and commentaire attributes. The explicit XML names mean
 * renaming properties leaves the format unchanged.
 */
namespace compagnonMac.commun;
using System;
using System.Net.NetworkInformation;
using QRCoder;
using System.Net.Sockets;
using Microsoft.Maui.Devices;
using Microsoft.Maui.ApplicationModel;

/// <summary>
/// Every value is kept as a raw string, so parsing versions or dates falls to the caller.
/// </summary>
[System.Xml.Serialization.XmlRoot(ElementName = "Release")]
public class Release
{
    [System.Xml.Serialization.XmlAttribute(AttributeName = "version")]
    public string Version { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "date")]
    public string Date { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "osmin")]
    public string Osmin { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "osmax")]
    public string Osmax { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "lien")]
    public string Lien { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "commentaire")]
    public string Commentaire { get; set; }
}

[System.Xml.Serialization.XmlRoot(ElementName = "ListeReleases")]
public class ListeReleases
{

    private List<Release> itemsField;

    /// <summary>
    /// Release children sit directly under the root with no wrapping element; the backing field has
    /// no initializer, so the list is null until assigned.
    /// </summary>
    [System.Xml.Serialization.XmlElement(ElementName = "Release")]
    public List<Release> Release
    {
        get
        {
            return this.itemsField;
        }
        set
        {
            this.itemsField = value;
        }
    }

	[System.Xml.Serialization.XmlAttribute(AttributeName = "os")]
    public string Os { get; set; }

    [System.Xml.Serialization.XmlAttribute(AttributeName = "url")]
    public string url { get; set; }
}
