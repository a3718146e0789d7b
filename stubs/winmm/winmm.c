/*
 * Stand-in for winmm.dll's sndPlaySound (the Windows sound device), for running
 * EditVoicepack under Mono. The program plays in-memory wave images only
 * (SoundPlayer in EditVoicepack/src/SoundAndPhraseControl.cs):
 *     sndPlaySound(byte[] image, SND_MEMORY | SND_ASYNC [| SND_LOOP])   play / repeat
 *     sndPlaySound(null, 0)                                            stop
 * Instead of sounding, each play writes the wave image it is given to the file named
 * by the environment variable EVP_SOUND_OUT, overwriting it, so the file always holds
 * the last sound played. A stop writes nothing. Without EVP_SOUND_OUT a play is taken
 * and dropped.
 *
 * Build:  gcc -shared -fPIC -O2 -o libwinmm.so winmm.c
 * Mono finds it for [DllImport("winmm.dll")] through a dllmap in the exe's .config:
 *     <dllmap dll="winmm.dll" target="libwinmm.so"/>
 * with libwinmm.so beside the exe (or on LD_LIBRARY_PATH).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SND_MEMORY 0x0004

int sndPlaySound(const unsigned char *sound, unsigned int flags)
{
	const char *out;
	unsigned long length;
	FILE *file;

	if (sound == NULL)
		return 1;
	/* Without SND_MEMORY the argument is a file or alias name; the program never plays one. */
	if (!(flags & SND_MEMORY))
		return 0;
	if (memcmp(sound, "RIFF", 4) != 0)
		return 0;
	/* RIFF chunk: "RIFF", 32-bit little-endian size of what follows, then the data. */
	length = 8 + ((unsigned long)sound[4] | (unsigned long)sound[5] << 8
		| (unsigned long)sound[6] << 16 | (unsigned long)sound[7] << 24);

	out = getenv("EVP_SOUND_OUT");
	if (out == NULL || out[0] == '\0')
		return 1;
	file = fopen(out, "wb");
	if (file == NULL)
		return 0;
	if (fwrite(sound, 1, length, file) != length)
	{
		fclose(file);
		return 0;
	}
	if (fclose(file) != 0)
		return 0;
	return 1;
}
