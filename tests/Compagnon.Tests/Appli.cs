using System.Runtime.InteropServices;
using compagnonMac;
using MacCatalyst;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Compagnon.Tests;

// Une seule app par exécution : lancée par UIApplication.Main dans sa forme interne à l'hôte
public class Appli
{
	public Appli()
	{
		if (Environment.GetEnvironmentVariable("COMPAGNON_HOME") is not { Length: > 0 })
			Environment.SetEnvironmentVariable("COMPAGNON_HOME", Directory.CreateTempSubdirectory("compagnon-tests").FullName);
		// Un utilisateur installé, avec sa clef de l'année en cours
		Directory.CreateDirectory(DossierClefs);
		File.WriteAllText(Path.Combine(DossierClefs, Utilisateur + ".p12"), "certificat");
		File.WriteAllText(Path.Combine(DossierClefs, $"{Utilisateur}_{DateTime.Now.Year}.key"), "clef");
		File.WriteAllText(Path.Combine(DossierClefs, "durand.p12"), "certificat");
		Hote.Demarre(typeof(AppDelegate));
		PremierEcran = Fait("wait 500").GetAwaiter().GetResult();
	}

	public const string Utilisateur = "dupont";
	public static readonly string DossierClefs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Documents", "DRARAVO2", "Clefs2");

	public static string PremierEcran { get; private set; }

	// La page principale refait l'initialisation, comme après PageProxy
	public static async Task Relance()
	{
		await Hote.SurUi(() => { TalleNex.tacheLib.CTaskDraravo.delDraravo(); TalleNex.appdata.MyData.data.appInitialisee = false; return 0; });
		await Va("//MainPage/PageSupport");
		await Accueil();
	}

	public static Task Va(string in_route) => Hote.SurUi(() => Shell.Current.GoToAsync(in_route)).Unwrap();

	[DllImport("libc")]
	static extern int seteuid(uint in_uid);

	// Appel fait sous un utilisateur sans droits (nobody), le temps de l'appel
	public static T CommeUtilisateur<T>(Func<T> in_appel)
	{
		Assert.Equal(0, seteuid(65534));
		try { return in_appel(); }
		finally { seteuid(0); }
	}

	public static bool Journalise(string in_texte) { lock (Hote.Journal) return Hote.Journal.Any(l => l.Contains(in_texte)); }

	// Retour à la page principale, les dialogues ouverts fermés
	public static async Task<string> Accueil()
	{
		while (!(await Hote.Commande("answer")).StartsWith("? ")) { }
		await Va("//MainPage");
		return await Fait("wait 300");
	}

	// Commande de l'écran texte, puis attente d'un texte à l'écran
	public static async Task<string> Fait(string in_commande, string in_attendu = null, int in_delaiMs = 10000)
	{
		string ecran = await Hote.Commande(in_commande);
		for (int t = 0; in_attendu != null && !ecran.Contains(in_attendu) && t < in_delaiMs; t += 250)
			ecran = await Hote.Commande("wait 250");
		return ecran;
	}
}

[CollectionDefinition("app")]
public class CollectionApp : ICollectionFixture<Appli>
{
}
