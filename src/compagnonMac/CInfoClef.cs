using compagnonMac.libdraravo;

namespace compagnonMac
{
    /// <summary>
    /// L'état de la clef d'une année : active quand le service l'a trouvée.
    /// </summary>
    public class CInfoClef
    {
        public string Annee { get; set; }
        public bool Active { get; set; }

        public CInfoClef(CXmlKeyInfo in_info, string in_annee)
        {
            Annee = in_annee;
            Active = in_info != null && in_info.entete.Errno == CConstanteErreur.eRetour_ok;
        }
    }
}
