using System;

namespace GardaLin
{
    /// <summary>
    /// Receives the player's libvlc_state_t value each time the state changes.
    /// </summary>
    public delegate void StateChangedEventHandler(Int32 state);

    /// <summary>
    /// How RenderVideoTexture places the video in the target rectangle.
    /// </summary>
    public enum GardaLinShowVideoZoomMode
    {
        /// <summary>Keeps the video's aspect, centred, with bars (Module1.LetterboxRect).</summary>
        Letterbox = 0,
        /// <summary>Stretches the video over the whole rectangle.</summary>
        Stretch = 1
    }
}
