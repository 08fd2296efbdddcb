/*
 * Stateless helper extensions. They cover a local-space bounding box for a mesh hierarchy,
 * recursive layer assignment, list emptiness checks, and resetting a Live2D parameter to its
 * default. Further helpers classify HotkeyAction values, look up repeat parameters on a model,
 * destroy a found component, and compare enum lists regardless of order. The helpers are
 * independent of one another, apart from HasItems building on IsEmpty and the bounds and layer
 * helpers recursing on themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class MiscExtensions
{
    /// <summary>
    /// Returns an axis-aligned box in the root's local frame that covers every MeshFilter mesh on
    /// the root and all its descendants. It starts as a zero-size box at the local origin, so the
    /// origin is always inside the result. With no meshes, the result is that empty box at the
    /// origin. Other renderer types do not contribute.
    /// </summary>
    public static Bounds GetLocalBoundsForObject(GameObject go)
    {
        /*
         * https://forum.unity.com/threads/local-space-bounds-of-a-gameobject-with-child-renderers-using-c.1437762/
         */
        Bounds localBounds = new Bounds(Vector3.zero, Vector3.zero);
        Transform reference = go.transform;

        void Encapsulate(Transform child, ref Bounds bounds)
        {
            if (child.TryGetComponent(out MeshFilter mesh))
            {
                Bounds localSpaceBounds = mesh.sharedMesh.bounds;
                // Every corner goes to world space, then into the reference frame. This way the
                // child's own scale, rotation and offset are all applied.
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i pick the sign of the x, y and z extents, so the 8
                    // values of i visit all 8 corners. For example, i = 5 (binary 101) gives (+x,
                    // -y, +z).
                    Vector3 corner = localSpaceBounds.center + Vector3.Scale(localSpaceBounds.extents,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    bounds.Encapsulate(reference.InverseTransformPoint(child.TransformPoint(corner)));
                }

                /*
                 * At this point "bounds" can be thought of AABB in the "reference" frame 
                 * or frame of "GameObject" under consideration
                 */
            }

            // Include descendants too
            foreach (Transform c in child.transform)
            {
                // Recursion is depth-first and goes as deep as the hierarchy.
                Encapsulate(c, ref bounds);
            }
        }

        // Starting at the root itself means the root's own mesh, if it has one, is included.
        Encapsulate(reference, ref localBounds);

        return localBounds;
    }

    /// <summary>
    /// Sets the layer on every descendant, depth-first, but leaves t's own layer unchanged.
    /// </summary>
    public static void SetChildLayers(this Transform t, int layer)
    {
        for (int i = 0; i < t.childCount; i++)
        {
            var child = t.GetChild(i);
            child.gameObject.layer = layer;
            child.SetChildLayers(layer);
        }
    }

    /// <summary>
    /// Calling this on a null list throws rather than returning true, since it reads Count;
    /// HasItems has the same requirement.
    /// </summary>
    public static bool IsEmpty<T>(this List<T> list)
    {
        return list.Count == 0;
    }

    public static bool HasItems<T>(this List<T> list)
    {
        return !list.IsEmpty();
    }

    /// <summary>
    /// Writes the default both directly to Value and as an Override blend.
    /// </summary>
    public static void ResetToDefault(this Live2D.Cubism.Core.CubismParameter live2DParameter)
    {
        var value = live2DParameter.DefaultValue;
        live2DParameter.Value = value;
        live2DParameter.BlendToValue(Live2D.Cubism.Framework.CubismParameterBlendMode.Override, value);
    }

    /// <summary>
    /// Each predicate below is an equality test against HotkeyAction members; this one is true for
    /// both idle and one-shot animation changes.
    /// </summary>
    public static bool IsAnyAnim(this HotkeyAction action)
    {
        return action == HotkeyAction.ChangeIdleAnimation
            || action == HotkeyAction.TriggerAnimation;
    }

    public static bool IsIdleAnim(this HotkeyAction action)
    {
        return action == HotkeyAction.ChangeIdleAnimation;
    }

    public static bool IsOneShotAnimation(this HotkeyAction action)
    {
        return action == HotkeyAction.TriggerAnimation;
    }

    public static bool IsExp(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleExpression;
    }

    public static bool IsItemScene(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleItemScene;
    }

    public static bool IsRandomWorkshopDownload(this HotkeyAction action)
    {
        return action == HotkeyAction.DownloadRandomWorkshopItem;
    }

    public static bool IsRemoveAllExpressions(this HotkeyAction action)
    {
        return action == HotkeyAction.RemoveAllExpressions;
    }

    public static bool IsRemoveAllItemsFromScene(this HotkeyAction action)
    {
        return action == HotkeyAction.RemoveAllItems;
    }

    public static bool IsReloadTextures(this HotkeyAction action)
    {
        return action == HotkeyAction.ReloadTextures;
    }

    public static bool IsPositionChange(this HotkeyAction action)
    {
        return action == HotkeyAction.MoveModel;
    }

    public static bool IsScreenOverlayChange(this HotkeyAction action)
    {
        return action == HotkeyAction.ScreenColorOverlay;
    }

    public static bool IsArtMeshColorPreset(this HotkeyAction action)
    {
        return action == HotkeyAction.ArtMeshColorPreset;
    }

    public static bool IsBackgroundChange(this HotkeyAction action)
    {
        return action == HotkeyAction.ChangeBackground;
    }

    public static bool IsReloadMicrophone(this HotkeyAction action)
    {
        return action == HotkeyAction.ReloadMicrophone;
    }

    public static bool IsCameraCalibration(this HotkeyAction action)
    {
        return action == HotkeyAction.CalibrateCam;
    }

    public static bool IsWebItemAction(this HotkeyAction action)
    {
        return action == HotkeyAction.WebItemAction;
    }

    public static bool IsToggleModelSound(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleModelSound;
    }

    public static bool IsTakeScreenshot(this HotkeyAction action)
    {
        return action == HotkeyAction.TakeScreenshot;
    }

    public static bool IsLive2DEditorAPI(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleLive2DEditorAPI;
    }

    public static bool IsToggleTracker(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleTracker;
    }

    public static bool IsToggleTwitchFeature(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleTwitchFeature;
    }

    public static bool IsPostProcessingEffectPreset(this HotkeyAction action)
    {
        return action == HotkeyAction.LoadEffectPreset;
    }

    public static bool IsModelLoadHotkey(this HotkeyAction action)
    {
        return action == HotkeyAction.ChangeVTSModel;
    }

    public static bool IsLive2DItemAction(this HotkeyAction action)
    {
        return action == HotkeyAction.ExecuteItemAction;
    }

    /// <summary>
    /// True for exactly six actions: the expression, animation, color preset and model sound
    /// actions listed here.
    /// </summary>
    public static bool IsSupportedByLive2DItems(this HotkeyAction action)
    {
        return action == HotkeyAction.RemoveAllExpressions
                || action == HotkeyAction.ToggleExpression
                || action == HotkeyAction.ChangeIdleAnimation
                || action == HotkeyAction.TriggerAnimation
                || action == HotkeyAction.ArtMeshColorPreset
                || action == HotkeyAction.ToggleModelSound;
    }

    /// <summary>
    /// Only expression toggles, effect presets and item scenes count as togglable.
    /// </summary>
    public static bool CanBeToggled(this HotkeyAction action)
    {
        return action == HotkeyAction.ToggleExpression
            || action == HotkeyAction.LoadEffectPreset
            || action == HotkeyAction.ToggleItemScene;
    }

    /// <summary>
    /// Returns false when either argument is null; otherwise it matches the parameter's Id against
    /// the model's RepeatParameters.
    /// </summary>
    public static bool IsRepeatParameter(this Live2D.Cubism.Core.CubismParameter param, VTubeStudioModel vtsModel)
    {
        return param != null && vtsModel != null && vtsModel.RepeatParameters.Contains(param.Id);
    }

    /// <summary>
    /// String overload of the same check, taking the parameter Id directly.
    /// </summary>
    public static bool IsRepeatParameter(this string param, VTubeStudioModel vtsModel)
    {
        return param != null && vtsModel != null && vtsModel.RepeatParameters.Contains(param);
    }

    /// <summary>
    /// Destroys only the first matching component, on the transform or, when includeChildren is
    /// true, also among its descendants, and returns true if one was found. Object.Destroy takes
    /// effect at the end of the frame, so the component still exists until then.
    /// </summary>
    public static bool DestroyIfFound(this Transform baseTransform, Type type, bool includeChildren)
    {
        if (baseTransform != null && type != null)
        {
            var obj = includeChildren ? baseTransform.GetComponentInChildren(type) : baseTransform.GetComponent(type);

            if (obj != null)
            {
                UnityEngine.Object.Destroy(obj);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Compares the lists as sets, so order and duplicates are ignored: [A, A, B] matches [B, A].
    /// Two null lists count as equal, and one null list as unequal.
    /// </summary>
    public static bool EnumListsContainSameElementsIgnoreOrder<T>(List<T> list1, List<T> list2) where T : Enum
    {
        if (list1 == null && list2 == null)
        {
            return true;
        }
        else if (list1 == null || list2 == null)
        {
            return false;
        }
        // Convert your lists to HashSets and make the comparison
        var set1 = new HashSet<T>(list1);
        var set2 = new HashSet<T>(list2);
        return set1.SetEquals(set2);
    }
}
