/// <summary>
/// The webcam the user picked (name, "WIDTHxHEIGHT" resolution, frame rate, pixel format), kept in the config.
/// </summary>
public class SavedWebcamConfig
{
    public string name;
    public string resolution;
    public string fps;
    public string format;

    public SavedWebcamConfig(string name, string resolution, string fps, string format)
    {
        this.name = name;
        this.resolution = resolution;
        this.fps = fps;
        this.format = format;
    }

    public static SavedWebcamConfig FromSavedWebcam()
    {
        return new SavedWebcamConfig(ConfigManager.GetString(ConfigManager.C_WEBCAM_NAME), ConfigManager.GetString(ConfigManager.C_WEBCAM_RESOLUTION),
            ConfigManager.GetString(ConfigManager.C_WEBCAM_FPS), ConfigManager.GetString(ConfigManager.C_WEBCAM_FORMAT));
    }

    public static void ToSavedWebcam(SavedWebcamConfig config)
    {
        ConfigManager.SetString(ConfigManager.C_WEBCAM_NAME, config.name);
        ConfigManager.SetString(ConfigManager.C_WEBCAM_RESOLUTION, config.resolution);
        ConfigManager.SetString(ConfigManager.C_WEBCAM_FPS, config.fps);
        ConfigManager.SetString(ConfigManager.C_WEBCAM_FORMAT, config.format);
    }

    public bool IsValid()
    {
        return !string.IsNullOrWhiteSpace(name) && resolution != null && resolution.Split('x').Length == 2
            && int.TryParse(resolution.Split('x')[0], out _) && int.TryParse(resolution.Split('x')[1], out _) && int.TryParse(fps, out _);
    }

    public static explicit operator string(SavedWebcamConfig config)
    {
        return config.resolution + " @ " + config.fps + " FPS (" + config.format + ")";
    }
}
