/*
 * Pref<T> ties one key in MAUI Preferences to a default value and an in-memory copy. Its
 * constructor loads at once, so get() returns the stored value, or the default if none is stored.
 * MyPreferences groups the app's settings, and each property initializer reads storage when
 * MyPreferences is constructed.
 */
using Microsoft.Maui.Storage;

namespace TalleNex.pref
{
	public class Pref<T>
	{
		public string nom;
		T valeur;
		T valeurDefaut;

		public T get()
		{
			// Returns the cached copy without reading storage. A change made to the key elsewhere
			// shows only after load().
			return valeur;
		}

		public T load()
		{
			valeur = Preferences.Default.Get(nom, valeurDefaut);
			return valeur;
		}

		/// <summary>
		///     concerve une valeur et la sauvegarde
		/// </summary>
		/// <param name="in_valeur"></param>
		public void save(T in_valeur)
		{
			this.valeur = in_valeur;
			Preferences.Default.Set(nom, in_valeur);
		}

		public void save()
		{
			// Writes the cached value back, which is the last value loaded or saved.
			Preferences.Default.Set(nom, valeur);
		}

		public void reset()
		{
			// Stores the default under the key rather than removing the key.
			save(valeurDefaut);
		}



		public Pref(string in_nom, T in_valDefaut)
		{
			nom = in_nom;
			valeurDefaut = in_valDefaut;
			load();
		}
	}



	public class MyPreferences
	{
		public Pref<bool> skipApimail { get; set; } = new( "skipApimail", false);

		public Pref<DateTime> derniereVerificationUpdate { get; set; } =
			new("derniereVerificationUpdate", new DateTime(2024, 1, 1));

		public Pref<DateTime> derniereVerificationNotif { get; set; } =
			new("derniereVerificationNotif", new DateTime(2024, 1, 1));

		public Pref<DateTime> dernierAffichageNotif { get; set; } =
			new("dernierAffichageNotif", new DateTime(2024, 1, 1));

		public Pref<bool> webSocket { get; set; } = new Pref<bool>("webSocket", false);
		public Pref<bool> webSocketSsl { get; set; } = new Pref<bool>("webSocketSsl", false);

	}
}
