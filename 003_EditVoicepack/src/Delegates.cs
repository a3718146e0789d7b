namespace EditVoicepack
{
    /// <summary>
    /// Raised when the include state changes; sender is the changed object.
    /// </summary>
    public delegate void IncludeStateChangedDelegate(object sender);

    public delegate void ModificationCollectionChangedDelegate(object sender);

    public delegate void ValidationStateChangedDelegate(object sender);
}
