/*
 * A page that gathers a support number, a comment and a user name, then uploads a text summary
 * and, when it can be exported, a recent log file to a WebDAV store. Each time the page is shown,
 * initTrace reloads the saved options into the shared MyData.options and mirrors the trace flag
 * into the bound ModelTrace. envoi_Clicked first exports the last five days of logs, offers to
 * enable tracing when the export is too small, and then uploads. activationTrace flips tracing,
 * applies the new log level and persists the options.
 */
using TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.tacheLib;
using compagnonMac.libdraravo;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace compagnonMac;

public partial class PageTrace : ContentPage
{
	/// <summary>
	/// Bound as the page's BindingContext, so every state change below is made through this model.
	/// </summary>
	public ModelTrace mTrace = new ModelTrace();
	
	public PageTrace()
	{
		InitializeComponent();
		
		// The user list is filled once, from the names in MyData.mVm.Items, and later offered as
		// choices at send time.
		mTrace.ListeUsers.Clear();
		foreach (var user in MyData.mVm.Items)
		{
			mTrace.ListeUsers.Add(user.Nom);
		}
		mTrace.SaisiePossible = true;
		NavigatedTo += PageTrace_NavigatedTo;
		this.BindingContext = mTrace;
	}

	private void PageTrace_NavigatedTo(object sender, NavigatedToEventArgs e)
	{
		// Runs on every navigation to the page, so options changed elsewhere are reloaded each
		// time.
		initTrace();
	}

	public void initTrace()
	{
		if (MyData.data.comPrete)
		{
			// Options are read only when comPrete is set, and applied only when the reply reports
			// eRetour_ok; otherwise MyData.options keeps its current values.
			CXmlOptions ?reponse = CTaskDraravo.loadOptions();
			if (reponse != null && reponse.entete.Errno == CConstanteErreur.eRetour_ok)
			{
				TalleNex.appdata.MyData.options.ProxyEnabled = reponse.useProxy();
				TalleNex.appdata.MyData.options.ProxyDefault = reponse.useSystemProxy();
				// ProxyCustom is always the inverse of the system-proxy flag.
				TalleNex.appdata.MyData.options.ProxyCustom = !reponse.useSystemProxy();
				TalleNex.appdata.MyData.options.ProxyIP = reponse.proxyURL;
				TalleNex.appdata.MyData.options.ProxyPort = reponse.proxyPort;
				TalleNex.appdata.MyData.options.ProxyUser = reponse.username;
				TalleNex.appdata.MyData.options.ProxyMdp = reponse.password;
				TalleNex.appdata.MyData.options.LogLevel = reponse.logLevel;
				TalleNex.appdata.MyData.options.LogFolder = reponse.logFolder;
				TalleNex.appdata.MyData.options.ActiveTrace = reponse.isActive();
				mTrace.ActiveTrace = TalleNex.appdata.MyData.options.ActiveTrace;
			}
		}
	}

	private async void envoi_Clicked(object sender, EventArgs e)
	{
		// After a send has finished, whether it succeeded or failed, the same button returns to
		// the main page instead of sending again.
		if (mTrace.EnvoiTermine == true)
		{
			await Shell.Current.GoToAsync("//MainPage");
			return;
		}

		//On vérifie si les traces sont suffisantes, sinon on propose d'activer les traces
		string fichierExport = "compagnonMac-" + mTrace.NumRMA + "-logCompagnon.txt";
		// Exports the logs of the last five days, up to now, into the documents folder under a
		// name built from NumRMA.
		CXmlEntete ?reponse = CTaskDraravo.getExportLog(fichierExport, CStorage.documentsDir, DateTime.Now.AddDays(-5), DateTime.Now, "");
		bool logsOk = false;
		string fullPathLocalExport = Path.Combine(CStorage.documentsDir, fichierExport);
		if (File.Exists(fullPathLocalExport) && reponse != null && reponse.Errno == CConstanteErreur.eRetour_ok)
		{
			FileInfo fileInfo = new FileInfo(fullPathLocalExport);
			// The export counts as usable only above 2000 bytes: a 1500-byte file, or a missing
			// file, leaves logsOk false.
			if (fileInfo.Length > 2000)
			{
				logsOk = true;
			}
		}


		if (logsOk == false)
		{
			string message = "";
			List<string>boutons = new List<string>();
			if (mTrace.ActiveTrace == true)
			{
				message = "Il n'y a aucune donnée à transmettre. Pour collecter les informations nécessaires au traitement de votre demande, merci d'activer les traces.";
				boutons.Add("Annuler l'envoi et attendre la collecte des informations");
			}
			else
			{
				message = "Il n'y a aucune donnée à transmettre. Pour collecter les informations nécessaires au traitement de votre demande, merci d'activer les traces.";
				boutons.Add("Activer les traces");
			}
			boutons.Add("Envoyer la requête sans le traces");

			string ?choix = await DisplayActionSheet(message, "Annuler", null, boutons.ToArray());
			// A choice matching no case, including a null one, falls through and the send
			// continues as with the last button.
			switch (choix)
			{
				case "Annuler":
					return;
				case "Annuler l'envoi et attendre la collecte des informations":
					await Shell.Current.GoToAsync("..");
					return;
				case "Activer les traces":
					activationTrace();
					// The short pause comes after the options are saved and before navigating
					// back.
					await Task.Delay(500);
					await Shell.Current.GoToAsync("..");
					return;
				case "Envoyer la requête sans le traces":
					break;
			}
		}
		string? username = await DisplayActionSheet("Indiquez votre nom d'utilisateur", "Anonyme", null, mTrace.ListeUsers.ToArray());
		// A null result and a tap on "Anonyme" both end with the name "Anonyme".
		if (username == null)
		{
			mTrace.Username = "Anonyme";
		}
		else
		{
			mTrace.Username = username;
		}
		mTrace.Texte = "Envoi en cours";
		mTrace.Working = true;
		mTrace.SaisiePossible = false;
		mTrace.EnvoiPossible = false;
		await Task.Delay(100); //Laisse le temps à l'interface de se mettre à jour

		try
		{

			//écriture du fichier trace
			string date = DateTime.Now.ToString("yyyy/MM/dd HH:mm");
			string utilisateur = "Utilisateur : " + mTrace.Username;
			string user = string.Join(Environment.NewLine, new[]
			{
				utilisateur, 
				"Date : " + date,
				"Appareil : " + TalleNex.appdata.MyData.appInfo.dev,
				"OS : "+ TalleNex.appdata.MyData.appInfo.OS,
				"Version : "+ TalleNex.appdata.MyData.appInfo.version,
				"Commentaire : " + mTrace.Commentaire
			});
			// Both uploaded names share the NumRMA prefix, so the summary and the log export can
			// be matched.
			string fichierTrace = "compagnonMac-" + mTrace.NumRMA + "-trace.txt";
			var res1 = await CWebRequest.uploadStringToWebdav(fichierTrace, user);

			// The summary is always uploaded, but the log export is uploaded only if the local
			// file exists; without it the result is the summary's alone.
			if (File.Exists(fullPathLocalExport))
			{

				var res2 = await CWebRequest.uploadFileToWebdav(fichierExport, fullPathLocalExport);
				if (res1 is HttpResponseMessage r1 && res2 is HttpResponseMessage r2)
				{
					if (r1.IsSuccessStatusCode && r2.IsSuccessStatusCode)
					{
						mTrace.Texte = "Envoi réussi. Appuyer ici pour revenir au menu précédent.";
					}
					else
					{
						mTrace.Texte = "Echec de l'envoi. Appuyer ici pour revenir au menu précédent.";
						mTrace.SaisiePossible = true;
					}
				}
				else
				{
					// When either result is not an HttpResponseMessage, their texts are shown one
					// per line.
					mTrace.Texte = res1.ToString() + Environment.NewLine + res2.ToString();
					mTrace.SaisiePossible = true;
				}
			}
			else if (res1 is HttpResponseMessage r1 && r1.IsSuccessStatusCode)
			{
				mTrace.Texte = "Envoi réussi. Appuyer ici pour revenir au menu précédent.";
			}
			else
			{
				mTrace.Texte = res1 is HttpResponseMessage ? "Echec de l'envoi. Appuyer ici pour revenir au menu précédent." : res1.ToString();
				mTrace.SaisiePossible = true;
			}

			// Set after any upload outcome, but not when an exception is caught; in that case
			// SaisiePossible and EnvoiPossible stay false.
			mTrace.EnvoiTermine = true;
		}
		catch (Exception ex)
		{ 
			await DisplayAlert("Erreur", ex.Message, "Ok");
		}
		mTrace.Working = false;
	}

	private void Editor_TextChanged(object sender, TextChangedEventArgs e)
	{
		var newText = e.NewTextValue;
		// Keeps only letters and digits, for example "AB-12 3" becomes "AB123", and writes back
		// only when something was removed.
		var sanitizedText = new string(newText.Where(c => char.IsLetterOrDigit(c)).ToArray());
		if (sanitizedText != newText)
		{
			mTrace.NumRMA = sanitizedText;
		}
		// Sending needs at least three characters: "AB" disables it and "AB1" enables it.
		mTrace.EnvoiPossible = (mTrace.NumRMA.Length > 2);
		mTrace.Texte = "Appuyez ici pour envoyer les informations";
	}

	private async void fin_Clicked(object sender, EventArgs e)
	{
		// Goes two levels back in the Shell navigation stack.
		await Shell.Current.GoToAsync("../..");
	}

	private void trace_Clicked(object sender, EventArgs e)
	{
		activationTrace();
	}

	private void activationTrace()
	{
		// Toggles tracing and sets the log level from the new state: "debug" when on, "none" when
		// off.
		TalleNex.appdata.MyData.options.ActiveTrace = !TalleNex.appdata.MyData.options.ActiveTrace;
		mTrace.ActiveTrace = TalleNex.appdata.MyData.options.ActiveTrace;
		TalleNex.appdata.MyData.options.LogFolder = CStorage.logOutput;
		TalleNex.appdata.MyData.options.LogLevel = TalleNex.appdata.MyData.options.ActiveTrace ? "debug" : "none";
		// The new level takes effect through activeLog first; the three updateOption calls and
		// saveOptions then persist it.
		CTaskDraravo.activeLog(TalleNex.appdata.MyData.options.LogLevel, TalleNex.appdata.MyData.options.LogFolder, TalleNex.appdata.MyData.options.MaxLogSize);
		CTaskDraravo.updateOption("logLevel", TalleNex.appdata.MyData.options.LogLevel);
		CTaskDraravo.updateOption("logFolder", TalleNex.appdata.MyData.options.LogFolder);
		CTaskDraravo.updateOption("maxLogSize", TalleNex.appdata.MyData.options.MaxLogSize);
		CTaskDraravo.saveOptions();
	}
}
