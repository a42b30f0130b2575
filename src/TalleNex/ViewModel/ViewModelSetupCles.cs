/*
 * Runs the key installation as a polled state machine. fctTacheSetup loops on a timer, writes its
 * state to the bound ModelSetupCle, and moves numEtat through these steps in turn: plugin load,
 * key download, SMS short-code exchange, long-code install and download polling. The loop ends
 * when it reaches a success or failure state. The view talks back only through shared flags:
 * renvoiCodeSms clears DemandeEnvoiSms and chooses whether an SMS is sent, saisieSMS raises
 * saisieCodeSms, and annule sets annulation. The loop reads these flags on its next pass, so these
 * calls only take effect while fctTacheSetup is running.
 */
using TalleNex.appdata;
using TalleNex.Commun;
using TalleNex.install;
using TalleNex.Model;
using TalleNex.tacheLib;
using compagnonMac.libdraravo;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace TalleNex.ViewModel
{
	public class ViewModelSetupCles
	{

		/// <summary>
		/// State shared with the view: each step writes texts, visibility flags and progress here,
		/// and the loop reads back the typed short code and the cancellation flag.
		/// </summary>
		public ModelSetupCle MSetupCle { get; set; } = new ModelSetupCle();

		private string mediaId = "";
		private string otp = "";
		/// <summary>
		/// Set by saisieSMS when a four-character code is typed; step 5 resets it as it moves on to
		/// step 6.
		/// </summary>
		private bool saisieCodeSms = false;
		private etatSetup numEtat;
		/// <summary>
		/// Long code returned by getLongCode in step 6 and handed to the plugin in step 7.
		/// </summary>
		private string longCode = "";
		/// <summary>
		/// Whether the next short-code request asks the server to send an SMS; it starts true, step
		/// 4 clears it after each request, and renvoiCodeSms can set it again.
		/// </summary>
		private bool envoiSms = true;
		/// <summary>
		/// Returns 0 on success, -1 when the failure state ends the loop and -999 if an exception
		/// escapes the loop. It returns -3 whenever annulation is set at the end, which overrides
		/// the other values. Each pass waits delayAdaptatif, checks cancellation and the key
		/// folders, then runs exactly one case of the switch.
		/// </summary>
		internal async Task<int> fctTacheSetup(CInstall in_paramInstall)
		{
			DateTime tDeb = DateTime.Now;
			int retour = -1;
			// Poll period in milliseconds: 500 through the interactive steps, raised to 2000 once
			// step 7 has handed the install code to the plugin.
			int delayAdaptatif = 500;

			MSetupCle.UrlInstall = in_paramInstall.urlString;
			mediaId = in_paramInstall.mediaId;
			otp = in_paramInstall.otp;

			numEtat = etatSetup.etape1ChargementPlugin;
			MSetupCle.RetourPossible = false;
			MSetupCle.InstallEnCours = true;
			MSetupCle.annulation = false;

			MSetupCle.ProgressActivityVisible = true;
			MSetupCle.ProgressBarVisible = false;

			MSetupCle.ValeurProgressionChargement = 0;
			MSetupCle.ValeurIntProgressionChargement = 0;

			if (in_paramInstall.annee=="")
			{
				MSetupCle.Titre = "Installation des clefs";
			}
			else
			{
				MSetupCle.Titre = "Installation des clefs " + in_paramInstall.annee;
			}
			// Only the V2 folder is created here; both V1 folders must already exist, because the
			// loop fails the install on any pass where one of the three is missing.
			if (!System.IO.Path.Exists(CStorage.keyfolder))
			{
				System.IO.Directory.CreateDirectory(CStorage.keyfolder);
			}

			// Définir le répertoire pour le plugin
			CStorage.pluginDir = "/Applications/compagnonservice";

			// Boucle principale

			saisieCodeSms = false;
			try
			{
				while (MSetupCle.InstallEnCours)
				{
					await Task.Delay(delayAdaptatif);
					MSetupCle.DebugEtat = numEtat.ToString();

					setValeurProgression();

					// These checks run before the switch, so a cancellation or a missing folder
					// reaches the failure case on this same pass and ends the loop.
					if (MSetupCle.annulation)
					{
						numEtat = etatSetup.etapeFinEchec;
					}

					if (!CStorage.verifieDir(CStorage.keyfolder))
					{
						setTexteProgression($"Le répertoire d'installation V2 n'existe pas {CStorage.keyfolder}");
						numEtat = etatSetup.etapeFinEchec;
					}

					if (!CStorage.verifieDir(CStorage.keyfolderV1))
					{
						setTexteProgression($"Le répertoire d'installation V1 n'existe pas {CStorage.keyfolderV1}");
						numEtat = etatSetup.etapeFinEchec;
					}

					if (!CStorage.verifieDir(CStorage.keyfolderV1Legacy))
					{
						setTexteProgression($"Le répertoire d'installation V1 (legacy) n'existe pas {CStorage.keyfolderV1Legacy}");
						numEtat = etatSetup.etapeFinEchec;
					}

					switch (numEtat)
					{
						case etatSetup.etape1ChargementPlugin:
							setTexteProgression("Chargement du plugin...");
							CXmlInfoPlugin res1Xml = CTaskDraravo.global_loadPlugin(CStorage.pluginDir, CStorage.documentsDir);
							if (res1Xml.entete.Errno == CConstanteErreur.eRetour_ok)
							{
								numEtat = etatSetup.etape2ChargementCle;
							}
							else
							{
								numEtat = etatSetup.etapeFinEchec;
								setTexteProgression($"Chargement plugin impossible {res1Xml.entete.Errno}");
							}
							break;
						case etatSetup.etape2ChargementCle:
							setTexteProgression("Lancement du téléchargement...");
							// Starts the key download with the media id and OTP from the install
							// parameters; on success the view is asked whether to send an SMS and
							// the loop waits in step 3.
							ackNonQuery res2Xml = CTaskDraravo.plugin_ApicGetMedia_downloadKey(this.mediaId, otp);
							if (res2Xml.entete.Errno == CConstanteErreur.eRetour_ok)
							{
								numEtat = etatSetup.etape3DemandeEnvoiSms;
								MSetupCle.DemandeEnvoiSms = true;
								MSetupCle.ProgressActivityVisible = false;
								MSetupCle.ProgressBarVisible = false;

								// The time estimate starts again once the install code is
								// accepted, so the SMS and code-entry wait is not counted.
								tDeb = DateTime.Now;
							}
							else
							{
								numEtat = etatSetup.etapeFinEchec;
								setTexteProgression($"Téléchargement des clefs impossible {res2Xml.entete.Errno} {res2Xml.entete.Error}");
							}
							break;
						case etatSetup.etape3DemandeEnvoiSms:
							// Waits until renvoiCodeSms clears DemandeEnvoiSms, by which time
							// envoiSms holds the user's choice.
							if (!MSetupCle.DemandeEnvoiSms)
							{
								numEtat = etatSetup.etape4ShortCode;
							}
							break;
						case etatSetup.etape4ShortCode:
							MSetupCle.AttenteVisible = true;
							if (envoiSms)
							{
								setTexteProgression($"Patientez pendant l'envoi du SMS");
							}
							else
							{
								setTexteProgression($"Contact serveur...");
							}

							await Task.Delay(100);
							CXmlSendShortCode? res4Xml = await CComInstall.sendShortCode(this.mediaId, this.envoiSms);

							MSetupCle.AttenteVisible = false;
							await Task.Delay(100);

							// A null reply still moves on to code entry, with envoiSms cleared, so
							// step 5 only loops back to step 4 if the user asks again.
							if (res4Xml == null)
							{
								setTexteProgression($"Une erreur s'est produite, merci d'essayer de nouveau dans quelques minutes");
								numEtat = etatSetup.etape5AttenteSaisieCode;
								MSetupCle.SaisieShortCode = true;
								envoiSms = false;
							}
							else
							{
								// errno -1 is treated like success here: the action label is
								// refreshed and the server's message is shown before code entry.
								if (res4Xml.errno == CConstanteErreur.eRetour_ok || res4Xml.errno == -1)
								{
									gereBoutonAction();
									setTexteProgression(res4Xml.stringToDisplay);

									numEtat = etatSetup.etape5AttenteSaisieCode;
									MSetupCle.SaisieShortCode = true;
									envoiSms = false;
								}
								else
								{
									setTexteProgression($"Erreur : {res4Xml.stringToDisplay}");
									numEtat = etatSetup.etapeFinEchec;
								}
							}
							break;
						case etatSetup.etape5AttenteSaisieCode:
							// Stays in step 5 until saisieSMS flags a code; if renvoiCodeSms sets
							// envoiSms meanwhile, the loop returns to step 4 to request a new SMS.
							if (saisieCodeSms)
							{
								saisieCodeSms = false;
								MSetupCle.SaisieShortCode = false;
								MSetupCle.ProgressionVisible = true;
								MSetupCle.ProgressBarVisible = true;

								numEtat = etatSetup.etape6LongCode;
							}
							else
							{
								if (envoiSms)
								{
									numEtat = etatSetup.etape4ShortCode;
								}
							}
							break;
						case etatSetup.etape6LongCode:
							setTexteProgression("L'installation continue...");
							// Trades the typed short code for the long install code; a null reply
							// is reported as a missing internet connection.
							CXmlSendShortCode? res6Xml = await CComInstall.getLongCode(this.mediaId, MSetupCle.TxtSaisieCodeCourt);
							if (res6Xml != null)
							{
								if (res6Xml.errno == CConstanteErreur.eRetour_ok)
								{
									this.longCode = res6Xml.stringToDisplay;
									setTexteProgression($"Code correct");
									numEtat = etatSetup.etape7InstallCode;
								}
								else if (res6Xml.errno == -10)
								{
									setTexteProgression($"Code incorrect");

									bool demandeUtilisateur = false;
									CXmlkeyDownloadInfo res51Xml = CTaskDraravo.plugin_ApicGetMedia_getDownloadKeyInfo();
									if (res51Xml.entete.Errno == CConstanteErreur.eRetour_ok)
									{
										if (res51Xml.state == "InvalideDLOTP")
										{
											setTexteProgression($"Votre lien de téléchargement est incorrect ou périmé,{System.Environment.NewLine}" +
											$"Vérifiez la date validité du lien dans le mail envoyé,{System.Environment.NewLine}" +
											$"puis connectez vous à votre espace utilisateur pour générer un nouveau lien");
											numEtat = etatSetup.etapeFinEchec;
										}
										else
										{
											demandeUtilisateur = true;
										}
									}
									else
									{
										numEtat = etatSetup.etapeFinEchec;
										setTexteProgression($"Téléchargement des clefs impossible {res51Xml.entete.Errno} {res51Xml.entete.Error}");
									}

									// For another attempt the loop waits 1.5 s, clears the typed
									// code and returns to step 4. envoiSms is kept as last set, so
									// no new SMS is sent unless renvoiCodeSms asked for one.
									if (demandeUtilisateur)
									{
										await Task.Delay(1500);
										MSetupCle.TxtSaisieCodeCourt = "";
										MSetupCle.ProgressionVisible = false;
										MSetupCle.ProgressBarVisible = false;
										numEtat = etatSetup.etape4ShortCode;
									}
								}
								else
								{
									setTexteProgression($" Erreur : {res6Xml.errno}");
									numEtat = etatSetup.etapeFinEchec;
								}
							}
							else
							{
								setTexteProgression($"La connexion internet semble indisponible");
								numEtat = etatSetup.etapeFinEchec;
							}

							break;
						case etatSetup.etape7InstallCode:
							ackNonQuery res7Xml = CTaskDraravo.plugin_ApicGetMedia_setInstallCode(longCode);
							if (res7Xml.entete.Errno == CConstanteErreur.eRetour_ok)
							{
								numEtat = etatSetup.etape8AttenteFinTelechargement;
								delayAdaptatif = 2000;
								tDeb = DateTime.Now;
							}
							else
							{
								setTexteProgression($"{res7Xml.entete.Error} ({res7Xml.entete.Errno})");
								numEtat = etatSetup.etapeFinEchec;
							}
							break;
						case etatSetup.etape8AttenteFinTelechargement:

							//Gérer la récupération de l'explication post install
							if (MyData.startFromUrl.install.urlQuestionnaire==string.Empty)
							{
								CXmlPostInstallUrl r = CTaskDraravo.plugin_ApicGetMedia_getPostInstallURL();
								if (r.entete.Errno == CConstanteErreur.eRetour_ok)
								{
									MyData.startFromUrl.install.urlQuestionnaire = r.url;
								}
								else
								{
									MyData.startFromUrl.install.urlQuestionnaire = $"Erreur {r.entete.Errno} Post install Url ({r.entete.Error})";
								}
							}

							CXmlkeyDownloadInfo res8Xml = CTaskDraravo.plugin_ApicGetMedia_getDownloadKeyInfo();
							if (res8Xml.entete.Errno == CConstanteErreur.eRetour_ok)
							{
								switch (res8Xml.state)
								{
									case "requestSentWaiting":
										setTexteProgression(String.Join(Environment.NewLine,
											"Génération des clefs sur le serveur,",
											"Cela peut prendre quelques minutes,",
											"merci de patienter."));
										break;
									case "Downloading":
									case "WaitingToDecrypt":
									case "WaitForOTP":
									case "Unknown":
										// Progress is currentBloc divided by numberOfBloc: 3 of 12
										// blocks gives 0.25, shown as 25 percent. With no blocks
										// yet, only a waiting message is shown.
										if (res8Xml.numberOfBloc > 0)
										{
											MSetupCle.ValeurProgressionChargement = (double)res8Xml.currentBloc / res8Xml.numberOfBloc;
											MSetupCle.ValeurIntProgressionChargement = (int)(100 * MSetupCle.ValeurProgressionChargement);
											setTexteProgression(res8Xml.stateAsString + " " + calculTempsRestant(tDeb, MSetupCle.ValeurProgressionChargement));
										}
										else
										{
											setTexteProgression($"Attente démarrage du téléchargement...");
										}
										// Once the last block is in, the bar gives way to the
										// activity indicator and the finalisation text replaces
										// the block count.
										if (res8Xml.numberOfBloc > 0 && res8Xml.currentBloc == res8Xml.numberOfBloc)
										{
											MSetupCle.ProgressActivityVisible = true;
											MSetupCle.ProgressBarVisible = false;
											setTexteProgression($"Finalisation, merci de patienter...");
										}
										break;
									case "EndOfWork":
										setTexteProgression($"Installation réussie.");
										numEtat = etatSetup.etapeFinReussi;
										break;
									case "InvalideDLOTP":
										setTexteProgression($"Votre lien de téléchargement est incorrect ou périmé,{System.Environment.NewLine}" +
											$"Vérifiez la date validité du lien dans le mail envoyé,{System.Environment.NewLine}" +
											$"puis connectez vous à votre espace utilisateur pour générer un nouveau lien");
										numEtat = etatSetup.etapeFinEchec;
										break;
									case "OtherError":
										setTexteProgression($"Une erreur s'est produite pendant l'installation des clefs");
										numEtat = etatSetup.etapeFinEchec;
										break;
									// Any other state is only displayed; the loop stays in step 8
									// and polls again.
									default:
										setTexteProgression($"{res8Xml.stateAsString}");
										break;
								}
							}
							else
							{
								numEtat = etatSetup.etapeFinEchec;
								setTexteProgression($"Téléchargement des clefs impossible {res8Xml.entete.Errno} {res8Xml.entete.Error}");
							}



							break;
						case etatSetup.etapeFinReussi:
							MSetupCle.ProgressActivityVisible = false;
							MSetupCle.ProgressBarVisible = false;
							MSetupCle.InstallEnCours = false;
							retour = 0;
							break;
						case etatSetup.etapeFinEchec:
							MSetupCle.SaisieShortCode = false;
							MSetupCle.AttenteVisible = false;
							MSetupCle.ProgressActivityVisible = false;
							MSetupCle.ProgressBarVisible = false;
							MSetupCle.InstallEnCours = false;
							break;
					}
				}
			}
			catch (Exception exc)
			{
				CGestionErreur.ajouteErreur(exc);
				retour = -999;
				MSetupCle.InstallEnCours = false;
				MSetupCle.ProgressActivityVisible = false;
				MSetupCle.ProgressBarVisible = false;
			}

			// Cancellation wins over every other outcome, including success and an exception.
			if (MSetupCle.annulation)
			{
				retour = -3;
			}
			return retour;
		}

		private void setTexteProgression(string in_texte)
		{
			// A null text, such as a reply whose stringToDisplay is null, shows a fixed
			// placeholder instead.
			if (in_texte == null)
			{
				MSetupCle.TexteProgression= "Pas d'information";
				return;
			}
			MSetupCle.TexteProgression = in_texte;
		}

		private void setValeurProgression()
		{
			MSetupCle.ValeurProgressionGlobale = (double)numEtat / 8;
		}

		private string calculTempsRestant(DateTime in_tdeb,double in_progression)
		{
			string retour = "";
			// No estimate is given below 10 percent. Remaining time is elapsed seconds times
			// (1-p)/p: 30 s elapsed at p = 0.25 gives 90 s, shown as reste 1:30, while 45 s would
			// show as reste 45 s.
			if (in_progression > 0.1)
			{
				TimeSpan tpsEcoule = DateTime.Now.Subtract(in_tdeb);

				int tsec = (int)tpsEcoule.TotalSeconds;
				double tsecRestant = tsec * (1 - in_progression) / in_progression;
				int nbSecRestant = (int)tsecRestant;

				if (nbSecRestant < 60)
				{
					retour = $"reste {nbSecRestant} s";
				}
				else
				{
					int mm = nbSecRestant / 60;
					int ss = nbSecRestant % 60;
					retour = $"reste {mm}:{ss:00}";
				}
			}
			else
			{
				retour = $"calcul temps restant...";
			}

			return retour;
		}

		internal bool saisieSMS()
		{
			// Only exactly four characters set the flag that step 5 waits for; the return value
			// tells the view whether the code was taken.
			if (MSetupCle.TxtSaisieCodeCourt.Length == 4)
			{
				saisieCodeSms = true;
				return true;
			}
			return false;
		}

		internal void renvoiCodeSms(bool in_envoiSms)
		{
			// Asking for an SMS sends one only the first time, since CodeRenvoye then stays true;
			// later requests and a false argument go on without an SMS. Clearing DemandeEnvoiSms
			// releases step 3, and during step 5 an envoiSms of true sends the loop back to step
			// 4.
			if (in_envoiSms)
			{
				if (MSetupCle.CodeRenvoye == false)
				{
					envoiSms = true;
					MSetupCle.CodeRenvoye = true;
				}
				else
				{
					envoiSms = false;
				}
			}
			else
			{
				envoiSms = in_envoiSms;
			}
			MSetupCle.DemandeEnvoiSms = false;
		}

		internal void gereBoutonAction()
		{
			// The label offers to send the SMS only while no resend has been recorded in
			// CodeRenvoye.
			if (MSetupCle.TxtSaisieCodeCourt.Length == 4)
			{
				MSetupCle.TxtActionSaisieCodeCourt = "Valider";
			}
			else
			{
				if (MSetupCle.CodeRenvoye == true)
				{
					MSetupCle.TxtActionSaisieCodeCourt = "Saisissez les 4 caractères du code";
				}
				else
				{
					MSetupCle.TxtActionSaisieCodeCourt = "Saisissez les 4 caractères du code" + System.Environment.NewLine + "(Ou appuyez ici pour recevoir le SMS)";
				}
			}
		}
		internal async Task annule()
		{
			// Sets the flag that the loop checks on its next pass, then polls once a second for up
			// to five seconds until InstallEnCours drops. It returns after that even if the loop
			// is still running.
			int cpt = 5;
			MSetupCle.annulation = true;
			MSetupCle.TexteProgression = "Annulation en cours...";
			while (MSetupCle.InstallEnCours && cpt > 0)
			{
				await Task.Delay(1000);
				cpt--;
			}
		}
	}
}
