// Hôte : la part que UIKit et la plateforme MAUI de Mac Catalyst jouent sur un Mac, ici sans écran.
// Un fil UI qui est le dispatcher, les services Essentials, la fenêtre sur des handlers sans vue
// native, les dialogues et un écran texte piloté par des commandes (console ou tests).
using System.Collections.Concurrent;
using System.Reflection;
using System.Text;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Animations;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Storage;
using UIKit;
using UserNotifications;

namespace MacCatalyst
{
	public static class Hote
	{
		internal static readonly FilUi Ui = new();
		public static Window Fenetre { get; private set; }
		static MauiUIApplicationDelegate delegueApp;
		static readonly List<Dialogue> dialogues = new();
		// Vues des éléments de CollectionView faites depuis leur ItemTemplate, pour pouvoir les toucher
		static readonly List<View> elementsListes = new();

		// Ce que la plateforme a fait (ouvert, composé, notifié), dans l'ordre
		public static readonly List<string> Journal = new();

		public static void Trace(string in_texte)
		{
			lock (Journal) Journal.Add(in_texte);
			Console.WriteLine("[mac] " + in_texte);
		}

		public static void SurFilUi(Action in_action) => Ui.Dispatch(in_action);

		// UIApplication.Main : lance l'app puis lit les commandes sur l'entrée standard
		public static void Main(string[] args, Type in_typeDelegue) => Ui.Run(async () =>
		{
			Lance(in_typeDelegue);
			await Task.Delay(500);
			Console.WriteLine(EcranTexte());
			while (true)
			{
				string ligne = await Task.Run(Console.ReadLine);
				if (ligne == null || ligne.Trim() == "quit") break;
				if (ligne.Trim().Length == 0) continue;
				Console.WriteLine(await Execute(ligne.Trim()));
			}
		});

		// Forme dans le processus (tests) : l'app tourne sur son propre fil UI
		public static void Demarre(Type in_typeDelegue)
		{
			if (delegueApp != null) return;
			TaskCompletionSource pret = new();
			Thread fil = new(() => Ui.Run(async () =>
			{
				try { Lance(in_typeDelegue); pret.SetResult(); }
				catch (Exception ex) { pret.SetException(ex); }
				await new TaskCompletionSource().Task;
			})) { IsBackground = true, Name = "UI" };
			fil.Start();
			pret.Task.GetAwaiter().GetResult();
		}

		// Exécute une commande sur le fil UI et rend l'écran qui suit
		public static Task<string> Commande(string in_commande)
		{
			TaskCompletionSource<string> tcs = new();
			Ui.Dispatch(async () =>
			{
				try { tcs.SetResult(await Execute(in_commande)); }
				catch (Exception ex) { tcs.SetException(ex); }
			});
			return tcs.Task;
		}

		// Exécute une action sur le fil UI (tests)
		public static Task<T> SurUi<T>(Func<T> in_fonction)
		{
			TaskCompletionSource<T> tcs = new();
			Ui.Dispatch(() =>
			{
				try { tcs.SetResult(in_fonction()); }
				catch (Exception ex) { tcs.SetException(ex); }
			});
			return tcs.Task;
		}

		static void Lance(Type in_typeDelegue)
		{
			DispatcherProvider.SetCurrent(Ui);
			foreach ((Type facade, object service) in new (Type, object)[] {
				(typeof(Preferences), new PreferencesFichier()), (typeof(FileSystem), new SystemeFichiers()),
				(typeof(Launcher), new Lanceur()), (typeof(Email), new Courrier()), (typeof(DeviceInfo), new Appareil()),
				(typeof(AppInfo), new InfosApp()), (typeof(DeviceDisplay), new Ecran()), (typeof(Clipboard), new PressePapiers()) })
				(facade.GetMethod("SetDefault", BindingFlags.NonPublic | BindingFlags.Static)
					?? facade.GetMethod("SetCurrent", BindingFlags.NonPublic | BindingFlags.Static)).Invoke(null, [service]);

			DependencyService.Register<IFontNamedSizeService, TaillesPolices>();

			delegueApp = (MauiUIApplicationDelegate)Activator.CreateInstance(in_typeDelegue);
			delegueApp.FinishedLaunching(UIApplication.SharedApplication, new NSDictionary());

			// La configuration de scène nomme le délégué "SceneDelegate"
			Type typeScene = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
				.FirstOrDefault(t => t.GetCustomAttribute<RegisterAttribute>()?.Name == "SceneDelegate") ?? typeof(MauiUISceneDelegate);
			MauiUISceneDelegate delegueScene = (MauiUISceneDelegate)Activator.CreateInstance(typeScene);
			UIScene scene = new();
			delegueScene.WillConnect(scene, scene.Session, new UISceneConnectionOptions());
		}

		internal static void CreeFenetre(MauiUIApplicationDelegate in_delegue)
		{
			MauiContext contexte = new(new ServicesHote(in_delegue.Services));
			Application app = (Application)in_delegue.Application;
			app.DescendantAdded += (_, e) =>
			{
				switch (e.Element)
				{
					case Page p: p.IsPlatformEnabled = true; break;
					case ScrollView sv: sv.ScrollToRequested += (_, a) => { sv.SetScrolledPosition(a.ScrollX, a.ScrollY); sv.SendScrollFinished(); }; break;
					case WebView wv: ((IWebViewController)wv).EvaluateJavaScriptRequested += js => Task.FromResult<string>(null); break;
				}
			};
			Fenetre = (Window)((IApplication)app).CreateWindow(new ActivationState(contexte));
			Fenetre.Handler = new HandlerElement(contexte);
			Fenetre.Page.Handler = new HandlerVue(contexte);
			if (Fenetre.Page is Shell shell)
			{
				Realise(shell);
				shell.PropertyChanged += (_, e) => { if (e.PropertyName == nameof(Shell.CurrentState)) Realise(shell); };
			}
			((IWindow)Fenetre).Created();
			((IWindow)Fenetre).Activated();
		}

		static void Realise(Shell in_shell)
		{
			if (in_shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController c && c.Page == null) c.GetOrCreateContent();
		}

		// ---- dialogues : réponses données par la personne (commande "answer") ----
		sealed class Dialogue
		{
			public string Texte;
			public Action<string> Repond;
		}

		internal const string CleAlerte = "Microsoft.Maui.Controls.DisplayAlert", CleFeuille = "Microsoft.Maui.Controls.DisplayActionSheet", CleSaisie = "Microsoft.Maui.Controls.DisplayPrompt";

		static Task<T> Ouvre<T>(string in_texte, Func<string, T> in_conversion)
		{
			TaskCompletionSource<T> tcs = new(TaskCreationOptions.RunContinuationsAsynchronously);
			Dialogue d = new() { Texte = in_texte };
			d.Repond = r => { dialogues.Remove(d); tcs.TrySetResult(in_conversion(r)); };
			dialogues.Add(d);
			Trace("dialogue : " + in_texte);
			return tcs.Task;
		}

		internal static readonly Func<Page, AlertArguments, Task<bool>> Alerte = (p, a) =>
			Ouvre($"ALERTE « {a.Title} » « {a.Message} » [{string.Join(" | ", new[] { a.Accept, a.Cancel }.Where(b => b != null))}]", r => a.Accept != null && r == a.Accept);

		internal static readonly Func<Page, ActionSheetArguments, Task<string>> Feuille = (p, a) =>
			Ouvre($"CHOIX « {a.Title} » [{string.Join(" | ", a.Buttons.Append(a.Destruction).Append(a.Cancel).Where(b => b != null))}]", r => r);

		internal static readonly Func<Page, PromptArguments, Task<string>> Saisie = (p, a) =>
			Ouvre($"SAISIE « {a.Title} » « {a.Message} » [{a.Accept} | {a.Cancel}]", r => r == a.Cancel ? null : r);

		// ---- commandes ----
		public static async Task<string> Execute(string in_commande)
		{
			string verbe = in_commande.Split(' ')[0];
			string arg = in_commande.Length > verbe.Length ? in_commande[(verbe.Length + 1)..] : "";
			// « @n » à la fin : le n-ième élément qui convient plutôt que le dernier
			int rangVoulu = 0;
			System.Text.RegularExpressions.Match rangTexte = System.Text.RegularExpressions.Regex.Match(arg, verbe == "type" ? @" @(\d+)(?= *=)" : @" @(\d+)$");
			if (rangTexte.Success && verbe is "click" or "tap" or "type") { rangVoulu = int.Parse(rangTexte.Groups[1].Value); arg = arg.Remove(rangTexte.Index, rangTexte.Length); }
			T Choisit<T>(IEnumerable<T> in_liste) => rangVoulu > 0 ? in_liste.ElementAtOrDefault(rangVoulu - 1) : in_liste.LastOrDefault();
			string erreur = null;
			int attente = 400;
			switch (verbe)
			{
				case "click":
					View bouton = Choisit(Visibles().OfType<View>().Where(v => v is Button b && b.Text == arg
						|| v is ImageButton ib && NomImage(ib.Source) == arg || v is Button bi && NomImage(bi.ImageSource) == arg));
					ShellItem onglet = Shell.Current?.Items.FirstOrDefault(i => i.Title == arg);
					if (bouton == null && onglet != null) Shell.Current.CurrentItem = onglet;
					else if (bouton == null) erreur = "aucun bouton « " + arg + " »";
					else if (!bouton.IsEnabled) erreur = "bouton « " + arg + " » inactif";
					else ((IButton)bouton).Clicked();
					break;
				case "tap":
					View touche = Choisit(Visibles().Where(e => TexteDe(e) == arg || e is Image i && NomImage(i.Source) == arg)
						.Select(AvecToucher).Where(v => v != null));
					if (touche == null) erreur = "rien à toucher pour « " + arg + " »";
					else foreach (TapGestureRecognizer t in touche.GestureRecognizers.OfType<TapGestureRecognizer>())
						typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, [touche, null]);
					break;
				case "type":
					int egal = arg.IndexOf('=');
					string nom = egal < 0 ? arg : arg[..egal].Trim();
					InputView champ = Choisit(Visibles().OfType<InputView>().Where(c => c.Placeholder == nom || c.StyleId == nom));
					if (champ == null || egal < 0) erreur = "aucun champ « " + nom + " » (type <champ> = <texte>)";
					else if (!champ.IsEnabled || champ.IsReadOnly) erreur = "champ « " + nom + " » inactif";
					else champ.Text = arg[(egal + 1)..].Trim();
					break;
				case "check":
					List<CheckBox> cases = Visibles().OfType<CheckBox>().ToList();
					CheckBox caseACocher = int.TryParse(arg, out int rang) && rang >= 1 && rang <= cases.Count ? cases[rang - 1]
						: cases.FirstOrDefault(c => c.Parent is Layout l && l.Children.Any(e => e is Label lb && lb.Text == arg));
					if (caseACocher == null) erreur = "aucune case « " + arg + " »";
					else if (!caseACocher.IsEnabled) erreur = "case « " + arg + " » inactive";
					else caseACocher.IsChecked = !caseACocher.IsChecked;
					break;
				case "answer":
					if (dialogues.Count == 0) erreur = "aucun dialogue ouvert";
					else dialogues[0].Repond(arg);
					break;
				case "url":
					delegueApp.OpenUrl(UIApplication.SharedApplication, new NSUrl(arg), new NSDictionary());
					break;
				case "notification":
					int numero = int.TryParse(arg, out int n) ? n : UNUserNotificationCenter.Current.Delivered.Count;
					if (numero < 1 || numero > UNUserNotificationCenter.Current.Delivered.Count) erreur = "aucune notification " + arg;
					else UNUserNotificationCenter.Current.Clique(numero);
					break;
				case "back":
					await Shell.Current.GoToAsync("..");
					break;
				case "wait":
					attente = int.TryParse(arg, out int ms) ? ms : 1000;
					break;
				case "show":
					attente = 0;
					break;
				default:
					erreur = "commandes : click, tap, type, check, answer, url, notification, back, wait, show, quit";
					break;
			}
			if (erreur != null) return "? " + erreur;
			await Task.Delay(attente);
			return EcranTexte();
		}

		static View AvecToucher(Element in_element)
		{
			for (Element e = in_element; e != null && e is not Page; e = e.Parent)
				if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return v;
			return null;
		}

		static string NomImage(ImageSource in_source) => (in_source as FileImageSource)?.File;

		static string TexteDe(Element in_element) => in_element switch
		{
			Label { FormattedText: not null } l => string.Concat(l.FormattedText.Spans.Select(s => s.Text)),
			Label l => l.Text,
			Button b => b.Text,
			_ => null,
		};

		public static Page PageCourante => Shell.Current?.CurrentPage ?? Fenetre?.Page;

		// Éléments visibles de la page, les éléments des listes compris
		static List<Element> Visibles()
		{
			List<Element> liste = new();
			elementsListes.Clear();
			Parcourt(PageCourante, liste);
			return liste;
		}

		static void Parcourt(Element in_element, List<Element> io_liste)
		{
			if (in_element == null || in_element is VisualElement { IsVisible: false }) return;
			io_liste.Add(in_element);
			if (in_element is ItemsView iv && iv.ItemTemplate != null)
			{
				foreach (object item in iv.ItemsSource?.Cast<object>() ?? [])
				{
					DataTemplate modele = iv.ItemTemplate is DataTemplateSelector s ? s.SelectTemplate(item, iv) : iv.ItemTemplate;
					if (modele.CreateContent() is View vue)
					{
						vue.BindingContext = item;
						elementsListes.Add(vue);
						Parcourt(vue, io_liste);
					}
				}
				return;
			}
			foreach (Element enfant in ((IVisualTreeElement)in_element).GetVisualChildren().OfType<Element>())
				Parcourt(enfant, io_liste);
		}

		// L'écran texte : titre, route, puis ce qui est visible
		public static string EcranTexte()
		{
			Page page = PageCourante;
			StringBuilder sb = new();
			sb.AppendLine($"=== {page?.GetType().Name} « {page?.Title} » {Shell.Current?.CurrentState?.Location}");
			if (Shell.Current?.Items.Count > 1) sb.AppendLine("  onglets : " + string.Join(" ", Shell.Current.Items.Select(i => $"[{i.Title}]")));
			foreach (Element e in Visibles())
			{
				string ligne = e switch
				{
					Label l => TexteDe(l) is { Length: > 0 } t ? t : null,
					Button b => $"[{b.Text ?? NomImage(b.ImageSource)}]" + (b.IsEnabled ? "" : " (inactif)"),
					ImageButton ib => $"[{NomImage(ib.Source)}]",
					Entry en => $"<{en.Placeholder ?? en.StyleId}> {(en.IsPassword ? new string('•', en.Text?.Length ?? 0) : en.Text)}",
					Editor ed => $"<{ed.Placeholder ?? ed.StyleId}> {ed.Text}",
					CheckBox cb => cb.IsChecked ? "(x)" : "( )",
					RadioButton rb => (rb.IsChecked ? "(o) " : "( ) ") + rb.Content,
					Image i when i.Source is StreamImageSource => "image (flux)",
					ActivityIndicator { IsRunning: true } => "…",
					ProgressBar pb => $"progression {pb.Progress:P0}",
					WebView { Source: UrlWebViewSource u } => "web : " + u.Url,
					WebView { Source: HtmlWebViewSource h } => "web : " + System.Text.RegularExpressions.Regex.Replace(h.Html ?? "", "<[^>]*>", " ").Trim(),
					_ => null,
				};
				if (ligne != null) sb.AppendLine("  " + ligne);
			}
			foreach (Dialogue d in dialogues) sb.AppendLine("  ! " + d.Texte);
			return sb.ToString().TrimEnd();
		}
	}

	// ---- fil UI : SynchronizationContext, IDispatcher et IDispatcherProvider ----
	sealed class FilUi : SynchronizationContext, IDispatcherProvider, IDispatcher
	{
		readonly BlockingCollection<Action> file = new();
		Thread fil;
		public IDispatcher GetForCurrentThread() => IsDispatchRequired ? null : this;
		public bool IsDispatchRequired => Thread.CurrentThread != fil;
		public bool Dispatch(Action action) { file.Add(action); return true; }
		public bool DispatchDelayed(TimeSpan delai, Action action) { Task.Delay(delai).ContinueWith(_ => Dispatch(action)); return true; }
		public IDispatcherTimer CreateTimer() => new Minuterie(this);
		/// <summary>
		/// Send is not overridden, so it runs the callback at once on the calling thread, unlike a
		/// UIKit main-thread context.
		/// </summary>
		public override void Post(SendOrPostCallback d, object state) => Dispatch(() => d(state));

		public void Run(Func<Task> in_principal)
		{
			fil = Thread.CurrentThread;
			SetSynchronizationContext(this);
			Task t = in_principal();
			while (!t.IsCompleted)
				if (file.TryTake(out Action a, 20))
					try { a(); } catch (Exception ex) { Hote.Trace("exception sur le fil UI : " + ex); }
			t.GetAwaiter().GetResult();
		}
	}

	sealed class Minuterie(FilUi in_ui) : IDispatcherTimer
	{
		Timer minuteur;
		public TimeSpan Interval { get; set; }
		public bool IsRepeating { get; set; } = true;
		public bool IsRunning => minuteur != null;
		public event EventHandler Tick;
		public void Start() => minuteur ??= new Timer(_ => in_ui.Dispatch(() => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }),
			null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
		public void Stop() { minuteur?.Dispose(); minuteur = null; }
	}

	sealed class TickerUi : Ticker
	{
		IDispatcherTimer minuterie;
		public override bool IsRunning => minuterie != null;
		public override void Start()
		{
			if (minuterie != null) return;
			minuterie = Hote.Ui.CreateTimer();
			minuterie.Interval = TimeSpan.FromMilliseconds(16);
			minuterie.Tick += (_, _) => Fire?.Invoke();
			minuterie.Start();
		}
		public override void Stop() { minuterie?.Stop(); minuterie = null; }
	}

	// Tailles nommées des polices (FontSize="Large"), comme sur Mac
	sealed class TaillesPolices : IFontNamedSizeService
	{
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
		{
			NamedSize.Micro => 12, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
			NamedSize.Body => 17, NamedSize.Caption => 12, NamedSize.Header => 22, NamedSize.Subtitle => 20, NamedSize.Title => 28,
			_ => 17,
		};
	}

	// Handlers sans vue native : ils portent le MauiContext
	sealed class HandlerElement : ElementHandler<IElement, object>
	{
		public HandlerElement(IMauiContext in_contexte) : base(new PropertyMapper<IElement, HandlerElement>()) => SetMauiContext(in_contexte);
		protected override object CreatePlatformElement() => new();
	}

	sealed class HandlerVue : ViewHandler<IView, object>
	{
		public HandlerVue(IMauiContext in_contexte) : base(new PropertyMapper<IView, HandlerVue>()) => SetMauiContext(in_contexte);
		protected override object CreatePlatformView() => new();
	}

	// Les services de l'app, plus les dialogues et les animations sur le fil UI
	sealed class ServicesHote(IServiceProvider in_services) : IKeyedServiceProvider
	{
		IAnimationManager animations;
		public object GetService(Type type) => type == typeof(IAnimationManager) ? animations ??= new AnimationManager(new TickerUi()) : in_services.GetService(type);
		public object GetKeyedService(Type type, object key) => key switch
		{
			Hote.CleAlerte => Hote.Alerte,
			Hote.CleFeuille => Hote.Feuille,
			Hote.CleSaisie => Hote.Saisie,
			_ => ((IKeyedServiceProvider)in_services).GetKeyedService(type, key),
		};
		public object GetRequiredKeyedService(Type type, object key) => GetKeyedService(type, key) ?? throw new InvalidOperationException($"aucun service {type} « {key} »");
	}
}
