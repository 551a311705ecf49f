using System.Reflection;
using GameReaderCommon;

namespace SimHub.Tests.DataPlugins
{
    /// <summary>
    /// Game frames as a reader hands them over: the status setters are internal to GameReaderCommon.
    /// </summary>
    internal class GameFrame : StatusDataBase
    {
        public GameFrame() : base(true, new GameUnitSettings())
        {
        }

        public override object GetRawDataObject() => null;

        public static void Set(object target, string property, object value)
        {
            target.GetType().GetProperty(property, BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
        }
    }
}
