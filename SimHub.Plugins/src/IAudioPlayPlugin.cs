// Written for the AudioControl part: the sound player that 028 and SimuLight ask PluginManager for
// with GetPlugin<IAudioPlayPlugin>(); AudioPlayPlugin (004) implements it. No file declared it.
namespace SimHub.Plugins
{
    public interface IAudioPlayPlugin
    {
        /// <summary>
        /// Plays the sound file (a path relative to the program folder, e.g. "Sounds\\Shutter.mp3").
        /// </summary>
        void Play(string fileName);
    }
}
