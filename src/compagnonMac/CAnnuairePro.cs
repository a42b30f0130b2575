using System.Collections.Generic;

namespace compagnonMac;

/// <summary>
/// La classe qui contient le résultat de la recherche par le WS de l'annuaire
/// </summary>
public class dataAnnuaireProJSon
{
    /// <summary>
    /// Kept as a string while count is an int, so the JSON must send total quoted and count as a
    /// number; otherwise deserialization throws.
    /// </summary>
    public string? total { get; set; }
    public int count { get; set; }
    public List<CContactPro>? results { get; set; }
}

/// <summary>
/// La classe qui contient le résultat de la recherche par le WS de l'annuaire
/// </summary>
public class CAnnuairePro
{
    /// <summary>
    /// Not checked by the caller; only the presence of results decides whether a contact is shown.
    /// </summary>
    public bool success { get; set; }
    public string? message { get; set; }
    public dataAnnuaireProJSon? data { get; set; }
}

/// <summary>
/// La classe retournée par l'annuaire santé en réponse à une recherche
/// </summary>
public class CContactPro
{
    /// <summary>
    /// Empty-string defaults keep fields non-null when the JSON omits them, though an explicit JSON
    /// null still yields null.
    /// </summary>
    public string nom { get; set; } = "";
    public string prenom { get; set; } = "";
    public string service { get; set; } = "";
    public string etablissement { get; set; } = "";
    public string cp { get; set; } = "";
    public string ville { get; set; } = "";
    public string numeroUtilisateur { get; set; } = "";
    public string identifiant { get; set; } = "";
    public string adresse { get; set; } = "";
    public string rpps { get; set; } = "";
    public string adeli { get; set; } = "";
    public string finess { get; set; } = "";
    public string specialite { get; set; } = "";
}
