using Xunit;

namespace Compagnon.Tests;

[Collection("app")]
public class DemarrageTests
{
	[Fact]
	public async Task L_app_demarre_sur_MainPage_et_repond_aux_dialogues()
	{
		Assert.Contains("=== MainPage", Appli.PremierEcran);
		Assert.Contains("La communication avec le service est impossible", Appli.PremierEcran);

		string ecran = await Appli.Accueil();

		ecran = await Appli.Fait("click Support", "PageSupport");
		Assert.Contains("//MainPage/PageSupport", ecran);
		ecran = await Appli.Fait("tap Configurer Apimail", "ALERTE");
		Assert.Contains("Apimail® n'est pas installé", ecran);
		ecran = await Appli.Fait("answer Ok");
		Assert.DoesNotContain("ALERTE", ecran);
		await Appli.Fait("back", "=== MainPage");
	}
}
