/*
 * Stores values in named scopes, each a concurrent key-value map that is created the first time
 * something is set in it. Reading an unknown scope or key returns null or the given default and
 * creates nothing.
 */
using System.Collections.Concurrent;

namespace SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;

using System.Collections.Generic;
using TaltaZa.Extensions;

/// <summary>
/// A scoped key-value storage class
/// </summary>
public class SharedStorage
{
    private readonly ConcurrentDictionary<string                         // ScopeName
                            , ConcurrentDictionary<string                // Key Name
                                , object>> _scopes = new(); // Value 

    public void Set(
        string scope,
        string key,
        object value)
    {
        // Setting a key that already exists overwrites its value.
        _scopes.GetOrAdd(scope, _ => new ConcurrentDictionary<string, object>())[key] = value;
    }

    public object GetOrDefault(
        string scope,
        string key,
        object defaultValue)
    {
        var s = _scopes.GetValueOrDefault(scope);
        if (s == null)
            return defaultValue;

        return s.GetValueOrDefault(key, defaultValue);
    }

    public object Get(
        string scope,
        string key)
    {
        var s = _scopes.GetValueOrDefault(scope);
        if (s == null)
            return null;

        return s.GetValueOrDefault(key);
    }

    public bool Has(string scope, string key)
    {
        return _scopes.GetValueOrDefault(scope)?.ContainsKey(key) == true;
    }

    /// <summary>
    /// Returns a copy, so later changes are not shared in either direction; an unknown scope gives
    /// an empty dictionary.
    /// </summary>
    public IReadOnlyDictionary<string, object> GetScope(string scope)
    {
        return new Dictionary<string, object>(_scopes.GetValueOrDefault(scope) ?? new());
    }
}
