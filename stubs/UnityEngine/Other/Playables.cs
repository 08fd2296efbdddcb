// Stand-in for the engine's UnityEngine.Playables module: a director that keeps its asset, time and play state.
using System;

namespace UnityEngine.Playables
{
    public enum PlayState { Paused = 0, Playing = 1 }

    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }

    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }

    public partial class PlayableAsset : ScriptableObject
    {
        public virtual double duration { get { return 0d; } }
    }

    public partial class PlayableDirector : Behaviour
    {
        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        public PlayableAsset playableAsset { get; set; }
        public PlayState state { get; private set; }
        public DirectorWrapMode extrapolationMode { get; set; }
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double time { get; set; }
        public double initialTime { get; set; }
        public double duration { get { return playableAsset != null ? playableAsset.duration : 0d; } }

        public void Play()
        {
            state = PlayState.Playing;
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset)
        {
            playableAsset = asset;
            Play();
        }

        public void Pause()
        {
            state = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume()
        {
            state = PlayState.Playing;
        }

        public void Stop()
        {
            state = PlayState.Paused;
            time = initialTime;
            stopped?.Invoke(this);
        }

        public void Evaluate()
        {
        }
    }
}
