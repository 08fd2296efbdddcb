using UnityEngine;

public class TwitchChatFlyTexGrabber : MonoBehaviour
{
    public Camera TwitchChatCamera;
    public RenderTexture CurrentTexture;

    public PostPPCameraBlit CameraBlit;

    public static RenderTexture CurrentTexture_Static;
    
    
    /// <summary>
    /// Starts at an impossible size so the first Update always creates the texture, even when the
    /// screen size is valid.
    /// </summary>
    Vector2Int screenRes = new Vector2Int(-100, -100);
    
    // Update is called once per frame
    void Update()
    {
        checkCreateNewTexture();
    }

    /// <summary>
    /// Lets other components force the size check immediately instead of waiting for the next
    /// Update.
    /// </summary>
    public void CheckIfTextureShouldBeRecreated() { checkCreateNewTexture(); }

    // check that the resolution of "CurrentTexture" matches the resolution of the program. Since
    //  the camera's RenderTexture needs to be recreated every time the resolution changes, setting that
    //  is handled here.
    void checkCreateNewTexture()
    {
        // Only runs on a size change, so the texture is built once per resolution rather than
        // every frame.
        if (Screen.width != screenRes.x || Screen.height != screenRes.y)
        {
            screenRes = new Vector2Int(Screen.width, Screen.height);

            // destroy the old texture
            if (CurrentTexture != null)
            {
                Destroy(CurrentTexture);
                CurrentTexture = null;
                // Keeps the static reference from pointing at a destroyed texture until the
                // replacement is assigned.
                CurrentTexture_Static = CurrentTexture;
            }

            // create the new texture
            CurrentTexture = new RenderTexture(screenRes.x, screenRes.y, 0, RenderTextureFormat.ARGB32);
            CurrentTexture_Static = CurrentTexture;

            // The camera must render into the new texture, or it would keep targeting the
            // destroyed one.
            TwitchChatCamera.targetTexture = CurrentTexture;

            // update the PostPPCameraBlit's render texture
            PostPPCameraBlit.SetRenderTexture(CurrentTexture);

        }

    }

    private void OnDestroy()
    {
        if(CurrentTexture != null)
        {
            if(TwitchChatCamera != null)
            {
                // The camera is detached before the texture is destroyed, so it never renders into
                // a freed target.
                TwitchChatCamera.enabled = false;
                TwitchChatCamera.targetTexture = null;
            }
            Destroy(CurrentTexture);
            CurrentTexture = null;
            CurrentTexture_Static = CurrentTexture;
        }
    }
}
