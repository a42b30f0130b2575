using System;
using System.Collections.Generic;
using TalleNex.appdata;

namespace TalleNex.Commun
{
	public static class CGestionErreur
	{
		public static List<Exception> listeErreurs = new List<Exception>();

		/// <summary>
		/// Garde l'erreur et passe son texte au journal des erreurs.
		/// </summary>
		public static void ajouteErreur(Exception in_exception)
		{
			listeErreurs.Add(in_exception);
			MyData.data.logErreur(in_exception.Message);
		}
	}
}
