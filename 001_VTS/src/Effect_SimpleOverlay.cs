/*
 * Shows an image chosen from the background folder as a tinted overlay that moves with the model,
 * and hands zoom, tracking and random-motion settings to a BackgroundShift. InitAndGetConfig must
 * run first, because it caches the image's RectTransform and size and creates the config items
 * that the other methods read. Picking or clearing a file, or UpdateEntity finding a different
 * path, calls fileMayHaveChanged, which records the path and starts a fade-out. Update then fades
 * to zero, calls loadTexture to swap the image, and fades back in. Loaded textures are kept in a
 * small cache keyed by full path, and the least recently used entry is evicted first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class Effect_SimpleOverlay : EffectControllerMonoBehaviour, IConfigurableEntity
{
    // CONST //

    private const string LOG_TAG = "[SimpleOverlay]";

    // CONFIGURATION START //
    public Live2DModelAnimator  ModelAnimator;
    public PostProcessingController PostController;
    public BackgroundShift BackgroundShifter;
    public RawImage OverlayImage;
    /// <summary>
    /// GetActive reports this item's Target, while its faded Value scales both the overlay opacity
    /// and the strength passed to BackgroundShifter.
    /// </summary>
    private BaseConfigItem_Float   Config_Active;
    private BaseConfigItem_SceneItem Config_Overlay_Texture;
    private BaseConfigItem_Float   Config_ZoomIn;
    private BaseConfigItem_Float   Config_TrackingX;
    private BaseConfigItem_Float   Config_TrackingY;
    private BaseConfigItem_Float   Config_Smoothing;
    private BaseConfigItem_Float   Config_RandomX;
    private BaseConfigItem_Float   Config_RandomY;
    private BaseConfigItem_Float   Config_RandomRotation;
    private BaseConfigItem_Float   Config_RandomSpeed;
    private BaseConfigItem_Color   Config_Overlay_Tint;
    private BaseConfigItem_Bool    Config_Overlay_Stretch;
    // CONFIGURATION END //
    
    // CACHE //
    private const int OVERLAY_CACHE_MAX  = 3;
    /// <summary>
    /// Grows by one each time a texture is shown and is stamped on that cache entry, so the entry
    /// with the smallest stamp is the least recently used.
    /// </summary>
    private int cacheCounter             = 0;
    /// <summary>
    /// Maps each full file path to its last-use stamp and texture. A texture evicted from here is
    /// destroyed, so any other holder of it would be left with a destroyed object.
    /// </summary>
    private SerializableDictionary<string, Tuple<int, Texture2D>>
        overlayTextureCache              = new SerializableDictionary<string, Tuple<int, Texture2D>>();

    // idle, fade out, fade out complete + set texture, fade in
    private GenericFadeState fadeState    = GenericFadeState.Idle;
    /// <summary>
    /// Multiplies the overlay alpha. It runs from 1 to 0 during fade-out and from 0 to 1 during
    /// fade-in, and stays at 1 while idle after a completed fade.
    /// </summary>
    private float            fadeVal      = 1f;
    /// <summary>
    /// Length of each half of the crossfade. At 60 fps each frame moves fadeVal by about 0.0167 /
    /// 0.4 ≈ 0.042, so fading out takes about 24 frames.
    /// </summary>
    private float            fadeSecs     = 0.4f;   
    /// <summary>
    /// Captured from the RawImage in InitAndGetConfig. Its height is kept for every texture and
    /// only the width is recomputed from each aspect ratio.
    /// </summary>
    private Vector2          initialSize  = new Vector2(1f, 1f);

    /// <summary>
    /// Path of the texture being shown or faded toward. fileMayHaveChanged compares against it to
    /// decide whether a new fade is needed.
    /// </summary>
    private string   currentFilePath      = null;
    private RectTransform imageRectTransform = null;
    
    // INIT CONFIG //
    public ConfigItemList InitAndGetConfig()
    {
        // The rect and its design size must be cached before any call to loadTexture, which
        // resizes the rect from them.
        imageRectTransform = (RectTransform)OverlayImage.transform;
        initialSize        = imageRectTransform.sizeDelta;
        
        Config = new ConfigItemList(true, this, "simple_overlay")
            .SetListEntryLine(L.GetString("eff_simple_overlay_a"))
            .SetExplanationLine(L.GetString("eff_simple_overlay_b"));
        
        Config_Active = Config.AddItem(
            BaseConfigItem_Float.Create("strength")
                .SetMin(0)
                .SetMax(1)
                .SetDefault(0)
                .SetFirstLine(L.GetString("f_strength_general"))
                .SetSecondLine(L.GetString("f_parameter_sets_opacity"))
                .SetIsActiveStateConfig(true)
        );

        // The button callback opens the file picker. The item's value holds only the file name,
        // which UpdateEntity later joins onto the background folder.
        Config_Overlay_Texture = Config.AddItem(
            BaseConfigItem_SceneItem.Create("texture_file")
                .SetDefault("")
                .SetGenericButtonCallback(startSpriteSelection_SpriteA)
                .SetGenericButtonText(L.GetString("g_m_select_file"))
                .SetFirstLine(L.GetString("g_eff_overlay_image"))
                .SetHelpLine(L.GetString("selected_from_backgrounds_f"))
        );
        
        Config_ZoomIn = Config.AddItem(
            BaseConfigItem_Float.Create("zoom_in")
                .SetMin(0)
                .SetMax(1)
                .SetDefault(0.35f)
                .SetFirstLine(L.GetString("eff_bg_shift_zoom_in"))
            );
                
        Config_TrackingX = Config.AddItem(
            BaseConfigItem_Float.Create("tracking_x")
                .SetMin(-2) 
                .SetMax(2)
                .SetDefault(-0.5f)
                .SetFirstLine(L.GetString("eff_bg_shift_tracking_x"))
            );

        Config_TrackingY = Config.AddItem(
            BaseConfigItem_Float.Create("tracking_y")
                .SetMin(-2)
                .SetMax(2)
                .SetDefault(-0.5f)
                .SetFirstLine(L.GetString("eff_bg_shift_tracking_y"))
            );
        
        Config_Smoothing = Config.AddItem(
            BaseConfigItem_Float.Create("tracking_smoothing")
                .SetMin(0)
                .SetMax(1)
                .SetDefault(0.3f)
                .SetFirstLine(L.GetString("eff_bg_shift_tracking_smoothing"))
            );
        
        Config_RandomX = Config.AddItem(
            BaseConfigItem_Float.Create("random_movement_x")
                .SetMin(0)
                .SetMax(2)
                .SetDefault(0.4f)
                .SetFirstLine(L.GetString("eff_bg_shift_random_movement_x"))
            );
        
        Config_RandomY = Config.AddItem(
            BaseConfigItem_Float.Create("random_movement_y")
                .SetMin(0)
                .SetMax(2)
                .SetDefault(0.4f)
                .SetFirstLine(L.GetString("eff_bg_shift_random_movement_y"))
            );
        
        Config_RandomRotation = Config.AddItem(
            BaseConfigItem_Float.Create("random_movement_rotation")
                .SetMin(0)
                .SetMax(2)
                .SetDefault(0.1f)
                .SetFirstLine(L.GetString("eff_bg_shift_random_movement_rotation"))
            );
        
        Config_RandomSpeed = Config.AddItem(
            BaseConfigItem_Float.Create("random_movement_speed")
                .SetMin(0.01f)
                .SetMax(2)
                .SetDefault(0.2f)
                .SetFirstLine(L.GetString("eff_bg_shift_random_movement_speed"))
            );
        
        Config_Overlay_Tint = Config.AddItem(
            BaseConfigItem_Color.Create("tint_color")
                .SetDefault(Color.white)
                .SetHasAlpha(true)
                .SetFirstLine(L.GetString("eff_general_tint_color"))
            );
        
        return Config;
    }



    /// <summary>
    /// Clicked opens a picker over .jpg and .png files directly in the background folder, without
    /// subfolders, and passes the clicked item along so the result callback can label it.
    /// PressedReset clears the label and selects no file, which starts a fade to no texture if a
    /// file was set.
    /// </summary>
    private void startSpriteSelection_SpriteA(MultiSelectionItem clickedItem, MultiSelectionItemGenericButtonInteractionType buttonInteraction)
    {
        if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.Clicked)
        {
            string fileDialogTitle = L.GetString("selected_from_backgrounds_f");
               
            string fileTypes = null;
            List<string> fileExt = new List<string> { ".jpg", ".png"};
            string folder        = IOHelper.GetBackgroundFolderPath();
            bool includeSubDirs  = false;
            
            SingletonMonoBehaviour<ItemSelectionProxy>.Instance().StartFileSelectionInFolder(spriteSelected_SpriteA,
                includeSubDirs,
                folder, 
                fileExt,
                fileDialogTitle,
                fileTypes,
                clickedItem);
        }
        else if (buttonInteraction == MultiSelectionItemGenericButtonInteractionType.PressedReset)
        {
            clickedItem.SecondTextLine.text = string.Empty;
            setSprite_SpriteA(string.Empty, string.Empty); 
        }
    }
    
    /// <summary>
    /// On success, writes the chosen name into the clicked item's second line and applies the file.
    /// A cancelled or failed selection changes nothing.
    /// </summary>
    private void spriteSelected_SpriteA(bool success, int selectedID, ItemSelectionProxy.VTSFileMetadata selectedFile, object lastClickedItemGenericObject)
    {
        if (success)
        {
            ((MultiSelectionItem)lastClickedItemGenericObject).SecondTextLine.text = EffectControllerMonoBehaviour.EM.Invoke(selectedFile.FileName);
            setSprite_SpriteA(selectedFile.FileName, selectedFile.FullFilePath);
        }
    }

    /// <summary>
    /// Target and Value are both set so the config item does not fade between names. The full path
    /// goes to fileMayHaveChanged to start the crossfade, then UpdateEntity reapplies the values
    /// and the post-processing system is notified.
    /// </summary>
    private void setSprite_SpriteA(string newFileName, string newFilePath)
    {
        Config_Overlay_Texture.Target = newFileName;
        Config_Overlay_Texture.Value  = newFileName;
        fileMayHaveChanged(newFilePath);
        UpdateEntity();
        SingletonMonoBehaviour<PostProcessingEffects>.Instance().PostProcessingConfigUpdated();
    }

    private void fileMayHaveChanged(string newFilePath)
    {
        
        bool bothNull             = string.IsNullOrEmpty(newFilePath);
        bool currentPathNull      = string.IsNullOrEmpty(currentFilePath);
        bool bothNullOrNoSelction = bothNull && currentPathNull;

        // A fade starts only on a real change: either exactly one of the new and current paths is
        // null or empty, or both are non-empty and differ by exact string comparison. Two empty
        // paths or two equal paths leave the state untouched, so repeated calls with the same path
        // do nothing. A change that arrives mid-fade restarts the fade-out from the current
        // fadeVal.
        if (bothNull && !currentPathNull || !bothNull && currentPathNull || (!bothNullOrNoSelction && !currentFilePath.Equals(newFilePath)))
        {
            currentFilePath = newFilePath;
            fadeState       = GenericFadeState.Out;
        }
    }
    // CONFIG END //
    
    // NON-COLLIDER ENTITY START//
    public float GetActive() 
    { 
        // Target is the requested strength, while Value may still be fading toward it.
        return Config_Active.Target;   
    }
    
    public void ResetTargetToDefault()
    {
        foreach (BaseConfigItem item in Config.ConfigItems)
        {
            item.ResetTargetToDefault();
        }
    }

    public void UpdateEntity()
    {
        // Moves every config item's Value toward its Target before any Value is read below.
        Config.FadeAllValuesToTarget();
        
        float currentGlobalStrength = PostProcessingEffects.GetCurrentStrength();
        
        // apply values 
        var totalStrength = currentGlobalStrength * Config_Active.Value;

        // Opacity comes from getCurrentColor and is zero when there is no texture. The image is
        // disabled whenever that alpha reaches zero.
        OverlayImage.color = getCurrentColor();
        OverlayImage.enabled = OverlayImage.color.a > 0;
        
        // Update texture by file path
        if (totalStrength>0)
        {
            var tex    = Config_Overlay_Texture.Target;
            var tarStr = tex != null ? Path.Combine(IOHelper.GetBackgroundFolderPath(), tex) : null;
            fileMayHaveChanged(tarStr);
        }

        // background movement values - 
        var zoomIn         = Config_ZoomIn.Value;          // default = 0.35;
        var trackX         = Config_TrackingX.Value;       // default = -0.5;
        var trackY         = Config_TrackingY.Value;       // default = -0.5;
        var smoothing      = Config_Smoothing.Value;       // default = 0.3;
        var randomX        = Config_RandomX.Value;         // default = 0.4;
        var randomY        = Config_RandomY.Value;         // default = 0.4;
        var randomRotation = Config_RandomRotation.Value;  // default = 0.1;
        var randomSpeed    = Config_RandomSpeed.Value;     // default = 0.2;

        // update background movement values, then total strength
        BackgroundShifter.SetMovement(zoomIn, trackX, trackY, smoothing, randomX, randomY, randomRotation, randomSpeed, 0);
        BackgroundShifter.SetActive(totalStrength);
        BackgroundShifter.SetStrengthAffectsZoom(false);
    }

    
    /// <summary>
    /// Runs the crossfade state machine. Idle does nothing. Out lowers fadeVal and loads the new
    /// texture when it reaches zero. In raises fadeVal back to one and then returns to Idle. Colour
    /// and enabled state are refreshed on every non-idle frame because getCurrentColor depends on
    /// fadeVal.
    /// </summary>
    private void Update()
    {
        
        if (fadeState == GenericFadeState.Idle)
        {
            return;
        }
       
        if (fadeState == GenericFadeState.Out)
        { 
            fadeVal = (fadeVal - Time.deltaTime / fadeSecs).Clamp01();
            OverlayImage.color = getCurrentColor();
            OverlayImage.enabled = OverlayImage.color.a > 0;

            // Swapping the texture only at zero opacity keeps the change hidden behind the fade.
            if (fadeVal <= 0)
            {
                fadeState = GenericFadeState.In;
                loadTexture(currentFilePath);
            }
        }   
        else if (fadeState == GenericFadeState.In)
        { 
            fadeVal = (fadeVal + Time.deltaTime / fadeSecs).Clamp01();

            if (fadeVal >= 1)
            {
                fadeState = GenericFadeState.Idle;
            }

            OverlayImage.color = getCurrentColor();
            OverlayImage.enabled = OverlayImage.color.a > 0;
        }
    }

    /// <summary>
    /// Sets OverlayImage.texture from the cache or from disk, then records the use in the cache and
    /// resizes the image. A null, empty or whitespace path, or an extension other than jpg or png,
    /// leaves the image with no texture. Any exception while reading also leaves no texture, and in
    /// each of these cases the method returns before touching the cache.
    /// </summary>
    private void loadTexture(string textureFileNameToLoad)
    {
        // Clear texture first to free memory.
        OverlayImage.texture = null;
        // "<EMPTY>" is used only to label log output.
        string fileName = textureFileNameToLoad == null ? "<EMPTY>" : Path.GetFileName(textureFileNameToLoad);
        Debug.Log("[SimpleOverlay] Switching overlay to file: \"" + fileName + "\".");
        
        // load the texture if not null, not empty and not whitespace
        Texture2D texture = null;
        if (textureFileNameToLoad != null && 
            !StringHelper.IsNullOrEmptyOrWhitespace(textureFileNameToLoad))
        {
            // make sure file type is allowed
            if (StringHelper.TrimAndLower(textureFileNameToLoad).EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) ||
                StringHelper.TrimAndLower(textureFileNameToLoad).EndsWith(".png", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Check cache first
                    Texture2D cachedTexture = null;
                    
                    // A cache entry whose texture is null counts as a miss, and the file is read
                    // again.
                    if (overlayTextureCache.TryGetValue(textureFileNameToLoad, out Tuple<int, Texture2D> cacheItem) 
                        && cacheItem.Item2 != null)
                    {
                        Debug.Log("[SimpleOverlay] Texture cache hit for file \"" + fileName + "\". Skip reading file.");
                        
                        cachedTexture = cacheItem.Item2;
                    }

                    // Then init using cached version or load from fs
                    
                    if (cachedTexture != null)
                    {
                        texture = cachedTexture;
                    }
                    else
                    {
                        Debug.Log("[SimpleOverlay] Texture cache miss for file \"" + fileName + "\". File is not cached so it will be read and inserted into cache.");
                        texture = IOHelper.ReadTexture2D(textureFileNameToLoad);
                    }

                    OverlayImage.texture = texture;
                }
                catch
                {
                    OverlayImage.texture = null;
                }
            }

            if (OverlayImage.texture == null)
            {
                Debug.Log("[SimpleOverlay] Failed to read image file for overlay: " 
                          + "\"" + fileName + "\". Make sure the file exists and is " 
                          + "a valid PNG or JPG image.");
            }
        }
        else
        {
            Debug.Log("[SimpleOverlay] No file selected or failed to load file: \"" + fileName + "\".");
        }

        if (OverlayImage.texture == null)
        {
            return;
        }

        // Each successful load, whether a hit or a miss, gets a fresh stamp, which makes this
        // entry the most recent.
        if (textureFileNameToLoad != null && texture != null)
        {
            cacheCounter++;

            if (!overlayTextureCache.TryGetValue(textureFileNameToLoad, out Tuple<int, Texture2D> cacheItem))
            {
                overlayTextureCache.Add(textureFileNameToLoad, new Tuple<int,Texture2D>(cacheCounter, texture));
            }
            else
            {
                // increase timestamp of cache item
                overlayTextureCache[textureFileNameToLoad] = new Tuple<int,Texture2D>(cacheCounter, cacheItem.Item2);
            }
            
            // Ensure there aren't too many cache entries. If exceeding preset values, remove one
            if (overlayTextureCache.Count > OVERLAY_CACHE_MAX)
            {
                // Only one entry can be added per call, so removing one restores the limit of
                // three. The entry just used holds the highest stamp and is never the one removed.
                // Example: with stamps {A:1, B:2, C:3}, loading D gives D:4, the count of 4
                // exceeds 3, and A is removed and its texture destroyed.
                int     oldestCount    = int.MaxValue;
                string  oldestEntryKey = null;
                
                foreach (var cacheEntry in overlayTextureCache)
                {
                    if (cacheEntry.Value.Item1 < oldestCount)
                    {
                        oldestCount    = cacheEntry.Value.Item1;
                        oldestEntryKey = cacheEntry.Key;
                    }
                }

                if (oldestEntryKey != null)
                {
                    string fName         = Path.GetFileName(oldestEntryKey);
                    
                    Debug.Log(LOG_TAG + " Cache full (max. is " + OVERLAY_CACHE_MAX + " entries, currently contains " + overlayTextureCache.Count + "). "+ 
                              "Removing entry with oldest last access date: \"" + fName + "\".");
                    
                    // The texture is read before the entry is removed so it can still be destroyed
                    // afterwards.
                    Texture2D tex        = overlayTextureCache[oldestEntryKey].Item2;
                    
                    overlayTextureCache.Remove(oldestEntryKey);
                    
                    if (tex != null)
                    {
                        // Textures are native Unity objects, so an evicted one is destroyed
                        // explicitly rather than left to garbage collection.
                        UnityEngine.Object.Destroy(tex);
                    }
                }
            }
        }
        

        // Keeps the original height and derives the width from the aspect ratio. For example, a
        // 1920×1080 image with an initial height of 500 gets a sizeDelta of about (888.9, 500).
        if (OverlayImage.texture != null && OverlayImage.texture.height > 0 && OverlayImage.texture.width > 0)
        {
            float aspectRatio = (float)OverlayImage.texture.width / (float)OverlayImage.texture.height;
            imageRectTransform.sizeDelta = new Vector2(aspectRatio * initialSize.y, initialSize.y);
        }
    }
    // CONFIG END //
    
    // NON-COLLIDER ENTITY END //


    private Color getCurrentColor()
    {
        // Alpha is tint alpha × global strength × active Value × fadeVal. For example, tint alpha
        // 1, global 1, active 0.5 and fadeVal 0.5 give 0.25. The alpha is forced to zero when
        // there is no texture, so an empty RawImage is not drawn as a tinted rectangle.
        float totalStrength = PostProcessingEffects.GetCurrentStrength() * Config_Active.Value;
        
        var col             = Config_Overlay_Tint.Value; 
        col.a               = col.a * totalStrength * fadeVal; 
        col.a               = OverlayImage. texture == null ? 0 : col.a; 
        return col;
    } 
}
