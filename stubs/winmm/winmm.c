/*
 * Stand-in for the sound device: the winmm.dll PlaySound entry point that Selrefen.Sounds
 * calls through P/Invoke. Mono maps winmm.dll to this library (Selrefen.Sounds.dll.config).
 * It accepts every call and plays nothing, as a machine without a sound card would.
 */
int PlaySound(const void *sound, void *module, int flags)
{
	(void)sound;
	(void)module;
	(void)flags;
	return 1;
}
