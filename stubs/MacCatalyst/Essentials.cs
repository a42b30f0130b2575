// Remplaçants des services Essentials que la plateforme Mac donnerait : préférences gardées dans un
// fichier, dossiers de l'app, lanceur et courrier qui impriment ce qu'ils ouvriraient, appareil Mac.
using System.Globalization;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace MacCatalyst
{
	static class Dossiers
	{
		// Dossier de l'utilisateur pour l'app ; COMPAGNON_HOME le déplace (tests)
		public static string Racine => Environment.GetEnvironmentVariable("COMPAGNON_HOME") is { Length: > 0 } r ? r
			: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Containers", "compagnon");
	}

	sealed class PreferencesFichier : IPreferences
	{
		readonly object verrou = new();
		readonly string fichier = Path.Combine(Directory.CreateDirectory(Dossiers.Racine).FullName, "preferences.json");
		Dictionary<string, string> valeurs;

		Dictionary<string, string> Valeurs => valeurs ??= File.Exists(fichier)
			? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(fichier)) : new();

		static string Cle(string key, string sharedName) => string.IsNullOrEmpty(sharedName) ? key : sharedName + "/" + key;

		void Ecrit() => File.WriteAllText(fichier, JsonSerializer.Serialize(valeurs));

		public bool ContainsKey(string key, string sharedName = null) { lock (verrou) return Valeurs.ContainsKey(Cle(key, sharedName)); }

		public void Remove(string key, string sharedName = null) { lock (verrou) { Valeurs.Remove(Cle(key, sharedName)); Ecrit(); } }

		public void Clear(string sharedName = null)
		{
			lock (verrou)
			{
				foreach (string cle in Valeurs.Keys.Where(k => string.IsNullOrEmpty(sharedName) ? !k.Contains('/') : k.StartsWith(sharedName + "/")).ToList())
					Valeurs.Remove(cle);
				Ecrit();
			}
		}

		public void Set<T>(string key, T value, string sharedName = null)
		{
			string texte = value switch
			{
				null => null,
				DateTime d => d.ToBinary().ToString(CultureInfo.InvariantCulture),
				DateTimeOffset o => o.ToString("O", CultureInfo.InvariantCulture),
				IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
				_ => value.ToString(),
			};
			lock (verrou)
			{
				if (texte == null) Valeurs.Remove(Cle(key, sharedName)); else Valeurs[Cle(key, sharedName)] = texte;
				Ecrit();
			}
		}

		public T Get<T>(string key, T defaultValue, string sharedName = null)
		{
			string texte;
			lock (verrou)
				if (!Valeurs.TryGetValue(Cle(key, sharedName), out texte)) return defaultValue;
			object valeur = typeof(T) == typeof(DateTime) ? DateTime.FromBinary(long.Parse(texte, CultureInfo.InvariantCulture))
				: typeof(T) == typeof(DateTimeOffset) ? DateTimeOffset.Parse(texte, CultureInfo.InvariantCulture)
				: Convert.ChangeType(texte, typeof(T), CultureInfo.InvariantCulture);
			return (T)valeur;
		}
	}

	sealed class SystemeFichiers : IFileSystem
	{
		public string AppDataDirectory => Directory.CreateDirectory(Path.Combine(Dossiers.Racine, "Data")).FullName;
		public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Dossiers.Racine, "Caches")).FullName;
		// Les fichiers Raw de l'app sont copiés à côté de l'exécutable
		public Task<Stream> OpenAppPackageFileAsync(string filename) => Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
		public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
	}

	sealed class Lanceur : ILauncher
	{
		/// <summary>
		/// This launcher opens nothing. CanOpenAsync always answers true, and the Open methods only
		/// trace the target and report success, whereas MAUI's launcher hands the URI or file to
		/// the system.
		/// </summary>
		public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);
		public Task<bool> OpenAsync(Uri uri) { Hote.Trace("ouvre " + uri); return Task.FromResult(true); }
		public Task<bool> OpenAsync(OpenFileRequest request) { Hote.Trace("ouvre le fichier " + request.File?.FullPath); return Task.FromResult(true); }
		public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
	}

	sealed class Courrier : IEmail
	{
		public bool IsComposeSupported => true;
		/// <summary>
		/// Only traces the message. No mail composer opens, unlike MAUI's Email.
		/// </summary>
		public Task ComposeAsync(EmailMessage message)
		{
			Hote.Trace($"courrier à {string.Join(", ", message.To ?? new())} | sujet : {message.Subject} | corps : {message.Body}"
				+ $" | pièces jointes : {string.Join(", ", (message.Attachments ?? new()).Select(a => a.FullPath))}");
			return Task.CompletedTask;
		}
	}

	sealed class Appareil : IDeviceInfo
	{
		public string Model => "Mac";
		public string Manufacturer => "Apple";
		public string Name => Environment.MachineName;
		public string VersionString => "14.0";
		public Version Version => new(14, 0);
		public DevicePlatform Platform => DevicePlatform.MacCatalyst;
		public DeviceIdiom Idiom => DeviceIdiom.Desktop;
		public DeviceType DeviceType => DeviceType.Physical;
	}

	sealed class InfosApp : IAppInfo
	{
		public string PackageName => "org.draravo.compagnon";
		public string Name => "compagnon";
		public string VersionString => "1.0";
		public Version Version => new(VersionString);
		public string BuildString => "1";
		public AppTheme RequestedTheme => AppTheme.Light;
		public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
		public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
		public void ShowSettingsUI() => Hote.Trace("ouvre les réglages de l'app");
	}

	sealed class Ecran : IDeviceDisplay
	{
		public bool KeepScreenOn { get; set; }
		public DisplayInfo MainDisplayInfo => new(2880, 1800, 2, DisplayOrientation.Landscape, DisplayRotation.Rotation0, 60);
		public event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged { add { } remove { } }
	}

	sealed class PressePapiers : IClipboard
	{
		/// <summary>
		/// The text is held only in this object and never reaches the system clipboard.
		/// </summary>
		string texte;
		public bool HasText => !string.IsNullOrEmpty(texte);
		public event EventHandler<EventArgs> ClipboardContentChanged;
		public Task SetTextAsync(string text) { texte = text; Hote.Trace("presse-papiers : " + text); ClipboardContentChanged?.Invoke(this, EventArgs.Empty); return Task.CompletedTask; }
		public Task<string> GetTextAsync() => Task.FromResult(texte);
	}
}
