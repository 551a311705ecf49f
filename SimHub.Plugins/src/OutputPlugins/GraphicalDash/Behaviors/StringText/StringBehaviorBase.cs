/*
 * Implements StringBehavior from four constructor arguments, so each concrete text behavior is
 * declared by a single base call. The arguments are the category, the name, the default text and a
 * function from game data to text.
 */
using System;
using GameReaderCommon;

namespace SimHub.Plugins.OutputPlugins.GraphicalDash.Behaviors.StringText;

public abstract class StringBehaviorBase : StringBehavior
{
    public StringBehaviorBase(string category, string name, string defaultValue,
        Func<GameData, string> valueProvider)
    {
        Category = category;
        Name = name;
        DefaultValue = defaultValue;
        ValueProvider = valueProvider;
    }

    private string Name { get; }

    private string Category { get; }
    private string DefaultValue { get; }

    private Func<GameData, string> ValueProvider { get; }

    public override string GetBehaviorName()
    {
        return Name;
    }

    public override string GetBehaviorCategory()
    {
        return Category;
    }

    public override string GetDefaultValue()
    {
        return DefaultValue;
    }

    public override string GetValue(GameData data)
    {
        // Invoking a null provider throws. A subclass that passes null, such as ActiveScreenName,
        // must therefore override GetValue.
        return ValueProvider.Invoke(data);
    }
}
