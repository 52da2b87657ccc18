// Stand-in for Plugin.Maui.Audio, the speaker: playing a file shows on the phone's screen which one plays.
using Stubs;

namespace Plugin.Maui.Audio;

public interface IAudioPlayer
{
    void Play();
}

public interface IAudioManager
{
    IAudioPlayer CreatePlayer(string path);
}

public class AudioManager : IAudioManager
{
    public static IAudioManager Current { get; } = new AudioManager();

    public IAudioPlayer CreatePlayer(string path) => new FilePlayer(path);

    private class FilePlayer(string path) : IAudioPlayer
    {
        public void Play()
        {
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            Screen.Show("sound", Path.GetFileName(path));
        }
    }
}
