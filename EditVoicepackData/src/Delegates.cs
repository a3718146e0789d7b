namespace EditVoicepack
{
    /// <summary>
    /// Raised when the include state changes; sender is the changed object.
    /// </summary>
    public delegate void IncludeStateChangedDelegate(object sender);

    public delegate void ModificationCollectionChangedDelegate(object sender);

    public delegate void ValidationStateChangedDelegate(object sender);

    /// <summary>
    /// Progress of a voicepack update: what is being done and how far it is, in percent.
    /// </summary>
    public delegate void GvpProgressDelegate(string actionText, int progressPercentage);

    /// <summary>
    /// Asked during a voicepack update; true stops the update.
    /// </summary>
    public delegate bool GvpCancelRequestedDelegate();
}
