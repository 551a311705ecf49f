using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon
{
    /// <summary>Gives the test data that previews the LED effects without a game.</summary>
    public interface ITestDataProvider
    {
    }

    /// <summary>An effect whose condition names cars, offered as test data choices.</summary>
    public interface ITestDataCarChoiceProvider
    {
        IEnumerable<CarChoice> GetAllCarChoices();
    }
}
