using CommunityToolkit.Mvvm.ComponentModel;

namespace compagnonMac;

public partial class PageConfigStart : ContentPage
{
    internal ModelConfigStart mConfigStart = new ModelConfigStart();
    public PageConfigStart()
    {
        InitializeComponent();
        BindingContext = mConfigStart;
        mConfigStart.DiagLaunchAgent = "Diagnostic du Service";
        mConfigStart.DiagOpenStartSession = "Diagnostic du démarrage à l'ouverture";
        Loaded += PageConfigStart_Loaded;
    }
    private async void PageConfigStart_Loaded(object sender, EventArgs e)
    {
#if MACCATALYST
        await tacheVerificationStatusLaunchAgent();
        await tacheVerificationStatusOuverture();
#endif
    }
    private async Task tacheVerificationStatusLaunchAgent()
    {
        await Task.Run(() =>
        {
            mConfigStart.ExistsLaunchAgent = LoginItemHelper.checkAutoStart(LoginItemHelper.VerifLaunchDaemon);
            mConfigStart.RunningShell = LoginItemHelper.checkAutoStart(LoginItemHelper.VerifRunningDaemon);
            mConfigStart.DiagLaunchAgentOK = mConfigStart.ExistsLaunchAgent && mConfigStart.RunningShell;
            if (mConfigStart.DiagLaunchAgentOK)
            {
                mConfigStart.DiagLaunchAgent = "Service actif";

            }
            else
            {
                mConfigStart.DiagLaunchAgent = "Service inactif";

            }
        });
    }
    private async Task tacheVerificationStatusOuverture()
    {
        await Task.Run(() =>
        {
            mConfigStart.DiagOpenStartSessionOK = LoginItemHelper.checkOuvertureSession();
            if (mConfigStart.DiagOpenStartSessionOK)
            {
                mConfigStart.DiagOpenStartSession = "Démarrage à l'ouverture de session actif";

            }
            else
            {
                mConfigStart.DiagOpenStartSession = "Démarrage à l'ouverture de session inactif";

            }
        });
    }

    private async void TapLaunchAgentGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (!mConfigStart.DiagLaunchAgentOK)
        {
            if (!mConfigStart.ExistsLaunchAgent || !mConfigStart.ExistsShell)
            {
                await LoginItemHelper.installLaunchAgent();
            }
            else if (!mConfigStart.RunningShell)
            {
                LoginItemHelper.startLaunchAgent();
            }
            await tacheVerificationStatusLaunchAgent();
        }
    }

    private async void TapStartSessionGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (!mConfigStart.DiagOpenStartSessionOK)
        {
            LoginItemHelper.registerOuvertureSession();
            await tacheVerificationStatusOuverture();
        }
    }
    private async void Button_Clicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync("PageAideStart");
    }
}

public partial class ModelConfigStart : ObservableObject
{
    [ObservableProperty]
    private string _diagLaunchAgent = "";

    [ObservableProperty]
    private bool _existsLaunchAgent;

    [ObservableProperty]
    private bool _existsShell;

    [ObservableProperty]
    private bool _runningShell;

    [ObservableProperty]
    private bool _diagLaunchAgentOK;

    [ObservableProperty]
    private string _diagOpenStartSession = "";

    [ObservableProperty]
    private bool _diagOpenStartSessionOK;
}
