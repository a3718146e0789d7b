/*
 * Declares a callback that takes one SoundSegment and returns nothing.
 */
namespace EditVoicepack
{
	public delegate void AddSelectedSoundDelegate(SoundSegment ss);
}
