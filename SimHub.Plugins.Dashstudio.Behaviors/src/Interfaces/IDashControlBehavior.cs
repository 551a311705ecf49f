using GameReaderCommon;
using System.Collections.Generic;

namespace SimHub.Plugins.Dashstudio.Behaviors.Core.Interfaces
{
    /// <summary>
    /// Behavior attached to a dash control: it is bound to its control, drives the control's
    /// properties from the game data on each update, and gives the designer its preview values.
    /// </summary>
    public interface IDashControlBehavior
    {
        object GetTargetItem();

        void Initialize(IDashControl control);

        void SetDesignerDefaults();

        string GetBehaviorName();

        string GetBehaviorCategory();

        void Update(GameData data);

        IEnumerable<string> GetControlledProperties();
    }
}
