namespace TalleNex.Data
{
	/// <summary>
	/// Une erreur journalisée : sa date et son texte.
	/// </summary>
	public class dbErreur
	{
		public string date { get; set; } = "";
		public string log { get; set; } = "";
	}
}
