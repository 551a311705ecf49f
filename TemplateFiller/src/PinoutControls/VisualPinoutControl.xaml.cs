/*
 * Contract for a board preview: pin label controls by key, plus code and family.
 */
using System.Collections.Generic;

namespace TemplateFiller.PinoutControls
{
    public interface IBoard
    {
        Dictionary<string, PinLabel> PinsControls { get; }
        string Code { get; }
        string Family { get; }
    }
}
