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
		Hote.Demarre(typeof(AppDelegate));
		PremierEcran = Fait("wait 500").GetAwaiter().GetResult();
	}

	public static string PremierEcran { get; private set; }

	// Retour à la page principale, les dialogues ouverts fermés
	public static async Task<string> Accueil()
	{
		while (!(await Hote.Commande("answer")).StartsWith("? ")) { }
		await await Hote.SurUi(() => Shell.Current.GoToAsync("//MainPage"));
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
