using System.Collections.Generic;

namespace SimHub.Plugins.DataPlugins.RGBDriverCommon
{
    /// <summary>
    /// Gives the test data that previews the LED effects without a game: the cars that the effects name are the
    /// test editor's car choices.
    /// </summary>
    public interface ITestDataProvider : ITestDataCarChoiceProvider
    {
    }

    /// <summary>An effect whose condition names cars, offered as test data choices.</summary>
    public interface ITestDataCarChoiceProvider
    {
        IEnumerable<CarChoice> GetAllCarChoices();
    }
}
