using UIKit;

namespace compagnonMac;

public class Program
{
	// Point d'entrée de l'application
	static void Main(string[] args)
	{
		UIApplication.Main(args, null, typeof(AppDelegate));
	}
}
