/// <summary>
/// Carries NDI output settings, namely the on state, NDI 5 use and an optional manual resolution.
/// It also carries flags for whether applying them succeeded, hit a cooldown or had an invalid
/// resolution. The constructor copies each argument into its matching field.
/// </summary>
public class NDISettings
{
    public bool NDIOn;
    public bool UseNDI5;
    public bool SetManualResolution;
    public int NDIResX;
    public int NDIResY;
    
    public bool WasSetSuccessfully;

    public bool CooldownNotOverYet;
    public bool InvalidResolution;
    
    public NDISettings(bool _NDIOn, bool _UseNDI5, bool _SetManualResolution, int _NDIResX, int _NDIResY, bool _WasSetSuccessfully, bool _CooldownNotOverYet, bool _InvalidResolution)
    {
        this.NDIOn = _NDIOn;
        this.UseNDI5 = _UseNDI5;
        this.SetManualResolution = _SetManualResolution;
        this.NDIResX = _NDIResX;
        this.NDIResY = _NDIResY;
        this.WasSetSuccessfully = _WasSetSuccessfully;
        this.CooldownNotOverYet = _CooldownNotOverYet;
        this.InvalidResolution = _InvalidResolution;
    }
}
