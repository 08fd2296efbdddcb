/// <summary>
/// One mode a webcam offers: its resolution ("WIDTHxHEIGHT"), frame rate and pixel format.
/// </summary>
public class WebcamCapability
{
    public string resolution;
    public int FPS;
    public string formatName;
}
