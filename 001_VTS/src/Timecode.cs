/*
 * Shows elapsed time as minutes:seconds:frames and flashes the camera background white on each
 * frame where a whole second is crossed. For example, at 75.5 seconds the label reads 01:15:30.
 */
using UnityEngine;
using UnityEngine.UI;

// Simple timecode and blinker for capture testing
internal sealed class Timecode : MonoBehaviour
{
    [SerializeField] private Text _label = null;
    [SerializeField] private Camera _camera = null;

    private Color _bgColor;

    private void Start()
    {
        _bgColor = _camera.backgroundColor;
    }

    private void Update()
    {
        // Timecode
        float time = Time.time;
        const float xrate = 60f;
        int frames = (int) (time * xrate % xrate);
        string label = string.Format("{0:00}:{1:00}:{2:00}",
           (int)(time / 60), (int)(time % 60), frames);
        _label.text = label;

        // Blink per second
        bool on = (int) time != (int) (time - Time.deltaTime);
        _camera.backgroundColor = on ? Color.white : _bgColor;
    }
}
