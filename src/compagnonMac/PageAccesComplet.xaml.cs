/*
 * Guides the user through granting macOS Full Disk Access by polling the access state and pulsing
 * indicator ellipses until the required accesses are granted. Each load starts a loop that checks
 * access through CAccesComplet.verifAccesComplet about every two seconds and copies the results
 * into the bound ModelAcces. The Loaded and Unloaded handlers share numChargement so that a loop
 * from an earlier load stops. Button handlers navigate back to MainPage, save the Apimail skip
 * choice, or switch the help video.
 */
using TalleNex.appdata;
using CommunityToolkit.Mvvm.ComponentModel;
using compagnonMac;
using Microsoft.Maui.Platform;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using CommunityToolkit.Mvvm.Input;
using System.Diagnostics;

namespace compagnonMac;

public partial class PageAccesComplet : ContentPage
{
	public ModelAcces mAcces;
	// Chaque chargement a son numéro ; la boucle d'un chargement précédent s'arrête
	private int numChargement = 0;

	public PageAccesComplet()
	{
		InitializeComponent();
		mAcces = new ModelAcces();
		BindingContext = mAcces;
		this.Loaded += PageAccesComplet_Loaded;
		this.Unloaded += PageAccesComplet_Unloaded;
	}

	private void PageAccesComplet_Unloaded(object? sender, EventArgs e)
	{
		// Moves the counter past any running loop's number, so that loop exits at its next check.
		numChargement++;
	}

    private async void PageAccesComplet_Loaded(object? sender, EventArgs e)
    {
		bool finReglage = false;
		bool lancementPanneau = false;
		bool hasSkipApimail = TalleNex.appdata.MyData.pref.skipApimail.get();
		// For example, the first load gets 1, unloading sets 2, and reloading gets 3, so loop 1
		// stops.
		int ceChargement = ++numChargement;
		mAcces.SkipApimail = hasSkipApimail;
		mAcces.InstalledApimail = CAccesComplet.presenceApimail();
		while (!finReglage && ceChargement == numChargement)
		{
			// The FadeTo calls are not awaited, so each fade runs during the one-second delay that
			// follows.
			if (! mAcces.AccesApimail) ellipseApimail.FadeTo(0.3, 1000);
			if (! mAcces.AccesIhm) ellipseCompagnon.FadeTo(0.3, 1000);
			if (! mAcces.AccesService) ellipseService.FadeTo(0.3, 1000);
			await Task.Delay(1000);
			// Page quittée pendant l'attente : plus d'ellipses à animer
			if (ceChargement != numChargement) break;
			if (! mAcces.AccesApimail) ellipseApimail.FadeTo(1.0, 1000);
			else ellipseApimail.Opacity = 1.0;
			if (! mAcces.AccesIhm) ellipseCompagnon.FadeTo(1.0, 1000);
			else ellipseCompagnon.Opacity = 1.0;
			if (! mAcces.AccesService) ellipseService.FadeTo(1.0, 1000);
			else ellipseService.Opacity = 1.0;
			await Task.Delay(1000);
			CAccesComplet.verifAccesComplet(MyData.data.installedApimail, out bool accesService, out bool accesIhm, out bool permApimail, out bool hasPermission, out var cmdResult);
			mAcces.AccesIhm = accesIhm;
			mAcces.AccesService = accesService;
			mAcces.ListedApimail = hasPermission;
			mAcces.AccesApimail = permApimail;
			// Apimail help is shown only when service and interface access are granted but Apimail
			// is not granted, skipped or listed.
			mAcces.AfficheAideApimail = mAcces.AccesService && mAcces.AccesIhm && (!mAcces.AccesApimail && !mAcces.SkipApimail && !mAcces.ListedApimail);
			MyData.data.accesCompletApimail = MyData.data.installedApimail && permApimail;
			// A skipped Apimail counts as done, so only service and interface access are still
			// required.
			finReglage = (mAcces.AccesService && mAcces.AccesIhm && (mAcces.AccesApimail || mAcces.SkipApimail));
			mAcces.DemandeRestart = finReglage;
			// If a video is open, this swaps it for the one that matches the current stage.
			if (mAcces.AfficheAideApimail)
			{
				if (mAcces.VideoAccesComplet)
				{
					mAcces.VideoAccesComplet = false;
					mAcces.VideoApimail = true;
				}
			}
			else
			{
				if (mAcces.VideoApimail)
				{
					mAcces.VideoAccesComplet = true;
					mAcces.VideoApimail = false;
				}
			}
			mAcces.ConditionsNonValides = !mAcces.DemandeRestart;
			// lancementPanneau opens the settings pane at most once per load, one second after the
			// first unfinished check.
			if (!finReglage && !lancementPanneau)
			{
				await Task.Delay(1000);
				lancementPanneau = true;
				panneauAccesComplet();
			}

		}
		// Also runs when a stale loop exits.
		mAcces.VideoAccesComplet = false;
		mAcces.VideoApimail = false;
	}

    private void ImageButton_Clicked(object? sender, EventArgs e)
    {
		panneauAccesComplet();
    }

    private void panneauAccesComplet()
	{
        Process.Start("open", "x-apple.systempreferences:com.apple.preference.security?Privacy_AllFiles");
    }

	private async void restart_Clicked(object? sender, EventArgs e)
	{
		await Shell.Current.GoToAsync("//MainPage");
	}

    private async void terminer_Tapped(object? sender, TappedEventArgs e)
    {
        await Shell.Current.GoToAsync("//MainPage");
    }

    private void skipapimail_Clicked(object? sender, EventArgs e)
    {
		// Saved so that the next load reads it as hasSkipApimail.
		mAcces.SkipApimail = true;
		TalleNex.appdata.MyData.pref.skipApimail.save(true);
    }

    private void film_Tapped(object? sender, TappedEventArgs e)
    {
		// A tap closes whichever video is open, or else opens the video for the current stage.
		if (mAcces.VideoAccesComplet)
		{
			mAcces.VideoAccesComplet = false;
			return;
		}
		if (mAcces.VideoApimail)
		{
			mAcces.VideoApimail = false;
			return;
		}
		if (mAcces.AfficheAideApimail)
		{
			mAcces.VideoAccesComplet = false;
			mAcces.VideoApimail = true;
			return;
		}
		mAcces.VideoAccesComplet = true;
		mAcces.VideoApimail = false;
	}

    private void videoAccesComplet_Tapped(object? sender, TappedEventArgs e)
    {
        mAcces.VideoAccesComplet = false;
    }

    private void videoApimail_Tapped(object? sender, TappedEventArgs e)
    {
        mAcces.VideoApimail = false;
    }
}
