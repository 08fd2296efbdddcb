/*
 * Answers a scene color overlay info request from the first ScreenColorOverlay found in the scene.
 * InitializeInternal locates that overlay once, and ExecuteInternal later reads its on state,
 * capture mode, current config and colors. The response carries the overlay color, the average
 * color and separate left, middle and right slice colors, and is sent back to the requesting
 * session.
 */
using UnityEngine;

public class Executor_SceneColorOverlayInfoRequest : IAPIRequestExecutor<SceneColorOverlayInfoRequest>
{
   private ScreenColorOverlay ColorOverlay = null;

   protected override void ExecuteInternal(APIBaseMessage<SceneColorOverlayInfoRequest> payload)
   {
       APIBaseMessage<SceneColorOverlayInfoResponse> Response = VTubeStudioAPI.GetBasicResponse<SceneColorOverlayInfoResponse>(payload.websocketSessionID, payload.requestID, SceneColorOverlayInfoResponse.NAME);

       bool overlayIsOn = ColorOverlay.IsOn();
       ScreenColorOverlaySetting conf = ColorOverlay.GetCurrentConfig();
       bool isWindowCapture = ColorOverlay.CurrentCaptureIsWindowCapture();
       Color overlayColor = ColorOverlay.GetColor();
       Color32 avgColor = ColorOverlay.GetAverageColor();
       Color32 colorLeft = ColorOverlay.GetColorLeft();
       Color32 colorMiddle = ColorOverlay.GetColorMiddle();
       Color32 colorRight = ColorOverlay.GetColorRight();

       Response.data = new SceneColorOverlayInfoResponse();
       Response.data.isWindowCapture = isWindowCapture;
       Response.data.active = overlayIsOn;
       Response.data.itemsIncluded = conf.IncludeItems;
       Response.data.baseBrightness = conf.BaseValue;
       Response.data.colorBoost = conf.OverlayValue;
       Response.data.smoothing = conf.Smoothing;
       // The float overlay color is scaled by 255, bounded to 0..500 and truncated, so values
       // above 1 are kept: 0.5 gives 127, 1.6 gives 408, 2.5 gives 500, and a negative value gives
       // 0.
       Response.data.colorOverlayR = (int)Mathf.Clamp(overlayColor.r * 0xFF, 0, 500);
       Response.data.colorOverlayG = (int)Mathf.Clamp(overlayColor.g * 0xFF, 0, 500);
       Response.data.colorOverlayB = (int)Mathf.Clamp(overlayColor.b * 0xFF, 0, 500);
       // Average and slice colors arrive as Color32, so their channels are already bytes and are
       // copied without scaling.
       Response.data.colorAvgR = avgColor.r;
       Response.data.colorAvgG = avgColor.g;
       Response.data.colorAvgB = avgColor.b;
       // Each slice's active flag comes from that part's include switch in the config, while its
       // color is reported whether or not the slice is included.
       Response.data.leftCapturePart = new SceneColorOverlayInfoResponse.ScreenSliceColor();
       Response.data.leftCapturePart.active = conf.IncludeLeft;
       Response.data.leftCapturePart.colorR = colorLeft.r;
       Response.data.leftCapturePart.colorG = colorLeft.g;
       Response.data.leftCapturePart.colorB = colorLeft.b;
       Response.data.middleCapturePart = new SceneColorOverlayInfoResponse.ScreenSliceColor();
       Response.data.middleCapturePart.active = conf.IncludeMid;
       Response.data.middleCapturePart.colorR = colorMiddle.r;
       Response.data.middleCapturePart.colorG = colorMiddle.g;
       Response.data.middleCapturePart.colorB = colorMiddle.b;
       Response.data.rightCapturePart = new SceneColorOverlayInfoResponse.ScreenSliceColor();
       Response.data.rightCapturePart.active = conf.IncludeRight;
       Response.data.rightCapturePart.colorR = colorRight.r;
       Response.data.rightCapturePart.colorG = colorRight.g;
       Response.data.rightCapturePart.colorB = colorRight.b;

       VTubeStudioAPI.sendToSession(Response);
   }

   protected override bool InitializeInternal()
   {
       ColorOverlay = GameObject.FindFirstObjectByType<ScreenColorOverlay>();
       // Returns false when no overlay exists; ExecuteInternal dereferences ColorOverlay without a
       // null check, so it needs this lookup to have succeeded.
       return ColorOverlay != null;
   }

   protected override string GetExecutorRequestName()
   {
       return SceneColorOverlayInfoRequest.NAME;
   }
}
