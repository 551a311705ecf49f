/*
 * Button instance kinds, custom or template; Custom is 0, the default.
 */
namespace SimHub.Plugins.StreamDeckButtons.Models
{
    public enum StreamDeckButtonInstanceMode
    {
        Custom, Template
    }
}
