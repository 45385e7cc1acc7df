namespace NEATVisuals
{
    /// <summary>
    /// Marks a display that follows playback (ConductorInputs); it asks for no members.
    /// </summary>
    public interface iPlaybackAwareDisplay
    {
    }
}
