// Index of the playing track in MusicManager.musics (0 is the main theme).
public enum MusicType
{
    Main,
    EGY,
    EGY_CANYON,
    EGY_METROPOLIS
}
