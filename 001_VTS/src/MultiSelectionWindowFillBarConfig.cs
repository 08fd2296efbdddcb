/*
 * Bundles one multi-selection window fill bar's settings: whether the bar and cancel control show,
 * plus per-frame update and cancel callbacks.
 */
using System;

public class MultiSelectionWindowFillBarConfig {
    public bool ShowBar;
    public bool ShowCancel;
    public Action<GenericFillBar> FrameUpdate;
    public Action CancelClicked;

    public MultiSelectionWindowFillBarConfig(bool showBar, bool showCancel, Action<GenericFillBar> frameUpdate, Action cancelClicked) {
        ShowBar = showBar;
        ShowCancel = showCancel;
        FrameUpdate = frameUpdate;
        CancelClicked = cancelClicked;
    }
}
