/*
 * Declares an empty public class with no members or data.
 */
using System.Windows;

namespace SimHub.Plugins.Styles
{
    public class SHMessageBoxResult
    {
    }
}
