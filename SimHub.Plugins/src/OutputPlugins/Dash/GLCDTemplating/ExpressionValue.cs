/*
 * Holds one formula's text, an optional pre-expression and the choice of interpreter, together
 * with the state an evaluator caches between runs: the loaded NCalc expression, the JS method, the
 * last value, a property shortcut and error details. Setting Expression, PreExpression or
 * Interpreter first calls Reset to clear that cached state, then raises change notices for
 * dependent views such as HashCode, IsNone and SyntaxHighlight so a bound editor refreshes.
 * HashCode builds a sharing key lazily from the lower-cased text. The key is either the shared
 * NoCache marker or an object from a static dictionary that every instance with the same text,
 * pre-expression and interpreter shares, and building it can also set UseRepeatIndex and
 * NoGlobalCache. For JSON, the ShouldSerialize methods and the OnDeserialized hook leave out
 * defaults: the NCalc interpreter, a blank pre-expression, and extension flags on non-JavaScript
 * formulas.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Windows;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using MahApps.Metro;
using Newtonsoft.Json;
using SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon;
using LanguagesDefinitions = SimHub.Plugins.OutputPlugins.Dash.TemplatingCommon.LanguagesDefinitions;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using NCalc;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace SimHub.Plugins.OutputPlugins.Dash.GLCDTemplating
{
    /// <summary>
    /// A formula in NCalc or JavaScript, with cached evaluation state, a cache key and change
    /// notices for the editor.
    /// </summary>
    public class ExpressionValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Sets Expression before Interpreter, so the null, one and zero flags are computed first.
        /// The Interpreter setter then resets again only if the interpreter differs from NCalc.
        /// JsExtensions is not set here, unlike the "js:" conversion, which turns on Local and
        /// Global.
        /// </summary>
        public ExpressionValue(string formula, Interpreter interpreter)
        {
            this.Expression = formula;
            this.Interpreter = interpreter;
        }

        /// <summary>
        /// Expression stays null, and ExpressionIsNullOrWhiteSpace and IsNone are already true from
        /// their field initializer and null check; the interpreter is NCalc.
        /// </summary>
        public ExpressionValue() { }

        /// <summary>
        /// A "js:" prefix of any case selects JavaScript and is stripped; null becomes an empty
        /// formula. Input is trimmed, so " 1 " then counts as ExpressionIsOne.
        /// </summary>
        public static implicit operator ExpressionValue(string input)
        {
            input = (input ?? string.Empty).Trim();
            // The lower-cased copy is only used for the test; Substring cuts the original text, so
            // "JS:Foo" keeps "Foo". The remainder is not trimmed again, so "js: 1" stores " 1".
            if (input.ToLowerInvariant().StartsWith("js:"))
            {
                return new ExpressionValue { Expression = input.Substring(3), Interpreter = Interpreter.Javascript, JsExtensions = JsExtensionsLoading.Local | JsExtensionsLoading.Global };
            }

            // Plain text keeps the default NCalc interpreter and leaves JsExtensions unset.
            return new ExpressionValue { Expression = input };
        }

        private JsExtensionsLoading jsExtensions;
        /// <summary>
        /// With Populate, a JSON object missing "JSExt" loads as Local|Global. OnDeserialized then
        /// clears the flags for non-JavaScript formulas, so only JS formulas keep this default.
        /// </summary>
        [DefaultValue(JsExtensionsLoading.Local | JsExtensionsLoading.Global)]
        [JsonProperty("JSExt", DefaultValueHandling = DefaultValueHandling.Populate)]
        public JsExtensionsLoading JsExtensions
        {
            get => jsExtensions;
            set
            {
                // Raises all three flag views because one enum change can change each of them.
                if (jsExtensions == value)
                    return;
                jsExtensions = value;
                RaisePropertyChanged(nameof(JsGlobal));
                RaisePropertyChanged(nameof(JsLocal));
                RaisePropertyChanged(nameof(JsEmbedded));
                RaisePropertyChanged(nameof(JsExtensions));
            }
        }

        /// <summary>
        /// Extension flags are written only for JavaScript formulas.
        /// </summary>
        public bool ShouldSerializeJsExtensions()
        {
            // Tests the stored Interpreter rather than UseJavascript, so a formula that is only
            // forced to JavaScript writes no flags.
            return this.Interpreter == Interpreter.Javascript;
        }

        /// <summary>
        /// After loading, non-JavaScript formulas carry no extension flags, whatever the file held.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            // Runs after all JSON members are read, so Interpreter already holds its saved value,
            // or NCalc if the file omitted it.
            if (this.Interpreter != Interpreter.Javascript)
            {
                JsExtensions = JsExtensionsLoading.None;
            }
        }

        [JsonIgnore]
        public bool JsGlobal
        {
            // Each of the three flag views reads a single bit of JsExtensions, and setting it goes
            // through the JsExtensions setter, which raises that setter's own notices as well.
            get => JsExtensions.HasFlag(JsExtensionsLoading.Global);
            set
            {
                if (JsGlobal == value)
                    return;
                // The XOR only runs when the flag is set, thanks to the equality check above, so
                // it always clears the bit.
                if (value)
                    JsExtensions |= JsExtensionsLoading.Global;
                if (!value)
                    JsExtensions ^= JsExtensionsLoading.Global;
                RaisePropertyChanged(nameof(JsGlobal));
            }
        }

        [JsonIgnore]
        public bool JsLocal
        {
            get => JsExtensions.HasFlag(JsExtensionsLoading.Local);
            set
            {
                if (JsLocal == value)
                    return;
                if (value)
                    JsExtensions |= JsExtensionsLoading.Local;
                if (!value)
                    JsExtensions ^= JsExtensionsLoading.Local;
                RaisePropertyChanged(nameof(JsLocal));
            }
        }

        [JsonIgnore]
        public bool JsEmbedded
        {
            get => JsExtensions.HasFlag(JsExtensionsLoading.Embedded);
            set
            {
                if (JsEmbedded == value)
                    return;
                if (value)
                    JsExtensions |= JsExtensionsLoading.Embedded;
                if (!value)
                    JsExtensions ^= JsExtensionsLoading.Embedded;
                RaisePropertyChanged(nameof(JsEmbedded));
            }
        }

        /// <summary>
        /// The definition is not stored, so each read parses the embedded XSHD bytes again and
        /// returns a fresh object.
        /// </summary>
        [JsonIgnore]
        public IHighlightingDefinition SyntaxHighlight
        {
            get
            {
                // Picks the dark or light colouring from the application theme; a new definition
                // is parsed on each read.
                if (ThemeManager.DetectAppStyle(Application.Current).Item1.Name == "BaseDark")
                {
                    // The colouring follows UseJavascript, so ForceJavascript also selects the
                    // JavaScript colouring.
                    using (MemoryStream stream = new MemoryStream(
                               UseJavascript ? LanguagesDefinitions.Languages.JavaScript_Mode_Dark : LanguagesDefinitions.Languages.NCalc_Mode_Dark))
                    {
                        using (XmlTextReader xmlReader = new XmlTextReader(stream))
                        {
                            return HighlightingLoader.Load(xmlReader, HighlightingManager.Instance);
                        }
                    }
                }

                // Any theme other than BaseDark falls through to the light definition.
                using (MemoryStream stream = new MemoryStream(
                           UseJavascript ? LanguagesDefinitions.Languages.JavaScript_Mode_Light : LanguagesDefinitions.Languages.NCalc_Mode_Light))
                {
                    using (XmlTextReader xmlReader = new XmlTextReader(stream))
                    {
                        return HighlightingLoader.Load(xmlReader, HighlightingManager.Instance);
                    }
                }
            }
        }

        /// <summary>
        /// Settings entry owning this formula; its scope answers the "scopedsettings." names.
        /// </summary>
        [JsonIgnore]
        public SimHub.Plugins.SettingsBuilderModule.ISettingEntry SettingScope { get; set; }

        /// <summary>
        /// Checked live on each read; it agrees with ExpressionIsNullOrWhiteSpace because the
        /// Expression setter updates that flag together with the text.
        /// </summary>
        [JsonIgnore]
        public bool IsNone => string.IsNullOrWhiteSpace(this.Expression);

        [JsonIgnore]
        public bool UseJavascript
        {
            get
            {
                // ForceJavascript overrides the stored Interpreter without changing it.
                if (ForceJavascript)
                    return true;
                return this.Interpreter == Interpreter.Javascript;
            }
            set
            {
                if (UseJavascript == value)
                    return;
                // Turning JavaScript off always sets NCalc, even if ForceJavascript keeps
                // UseJavascript true.
                this.Interpreter = value ? Interpreter.Javascript : Interpreter.NCalc;
                RaisePropertyChanged(nameof(SyntaxHighlight));
                RaisePropertyChanged(nameof(UseJavascript));
            }
        }

        /// <summary>
        /// NCalc is the default, matching ShouldSerializeInterpreter, which omits this value from
        /// JSON.
        /// </summary>
        private Interpreter interpreter = Interpreter.NCalc;

        public Interpreter Interpreter
        {
            get => interpreter;
            set
            {
                if (interpreter == value)
                    return;
                // Reset runs before the new interpreter is stored, dropping any LoadedExpression
                // or JsMethod built for the other language.
                Reset();
                interpreter = value;
                RaisePropertyChanged(nameof(UseJavascript));
                RaisePropertyChanged(nameof(SyntaxHighlight));
                // The interpreter is part of the cache key, so listeners must recompute HashCode.
                RaisePropertyChanged(nameof(HashCode));
                RaisePropertyChanged(nameof(Interpreter));
            }
        }
        /// <summary>
        /// NCalc is the default and is left out of the saved JSON.
        /// </summary>
        public bool ShouldSerializeInterpreter()
        {
            return this.Interpreter != Interpreter.NCalc;
        }

        /// <summary>
        /// Starts true because _Expression starts null.
        /// </summary>
        private bool expressionIsNullOrWhiteSpace = true;
        [JsonIgnore]
        public bool ExpressionIsNullOrWhiteSpace
        {
            get => expressionIsNullOrWhiteSpace;
            private set
            {
                if (expressionIsNullOrWhiteSpace == value)
                    return;
                expressionIsNullOrWhiteSpace = value;
                RaisePropertyChanged(nameof(ExpressionIsNullOrWhiteSpace));
            }
        }

        private bool expressionIsOne;
        [JsonIgnore]
        public bool ExpressionIsOne
        {
            get => expressionIsOne;
            private set
            {
                if (expressionIsOne == value)
                    return;

                expressionIsOne = value;
                RaisePropertyChanged(nameof(ExpressionIsOne));
            }
        }

        private bool expressionIsZero;
        [JsonIgnore]
        public bool ExpressionIsZero
        {
            get => expressionIsZero;
            private set
            {
                if (expressionIsZero == value)
                    return;

                expressionIsZero = value;
                RaisePropertyChanged(nameof(ExpressionIsZero));
            }
        }

        public string Expression
        {
            get => _Expression;
            set
            {
                // An ordinal comparison treats null and "" as different. Setting "" on a new
                // object therefore still runs Reset and raises the notices, although
                // ExpressionIsNullOrWhiteSpace stays true.
                if (string.Equals(_Expression, value, StringComparison.Ordinal))
                    return;

                // Any formula change drops cached evaluation state and the cache key before the
                // new text is stored.
                Reset();
                ExpressionIsNullOrWhiteSpace = string.IsNullOrWhiteSpace(value);
                // Exact text match only: "1.0" or " 1" are not treated as one.
                ExpressionIsOne = value == "1";
                // A value of "0" sets only ExpressionIsZero; any other text clears both the one
                // and the zero flags.
                ExpressionIsZero = value == "0";
                _Expression = value;
                RaisePropertyChanged(nameof(IsNone));
                RaisePropertyChanged(nameof(HashCode));
                RaisePropertyChanged(nameof(Expression));
            }
        }

        private string _Expression;
        private string _PreExpression;

        public string PreExpression
        {
            get => _PreExpression;
            set
            {
                if (string.Equals(_PreExpression, value, StringComparison.Ordinal))
                    return;
                // The pre-expression is part of the cache key, so changes clear cached state too.
                Reset();
                _PreExpression = value;
                RaisePropertyChanged(nameof(HashCode));
                RaisePropertyChanged(nameof(PreExpression));
            }
        }

        public bool ShouldSerializePreExpression()
        {
            // A whitespace-only pre-expression is not saved, though it still counts in the
            // HashCode key while it is in memory.
            return !string.IsNullOrWhiteSpace(PreExpression);
        }

        /// <summary>
        /// Reset clears Invalid and LastError but leaves LastFailTime as it was.
        /// </summary>
        [JsonIgnore]
        public bool Invalid;
        [JsonIgnore]
        internal string LastError;
        [JsonIgnore]
        internal DateTime LastFailTime;

        /// <summary>
        /// Clears everything derived from the formula text; UseRepeatIndex, ManagerHash,
        /// ErrorCounter and InstanceId are kept.
        /// </summary>
        internal void Reset()
        {
            LastValue = null;
            IsDeterminist = default;
            LoadedExpression = null;
            JsMethod = null;
            SimpleProperty = null;
            Invalid = false;
            LastError = null;
            // With HashObj null again, the next HashCode read rebuilds the key from the current
            // text.
            HashObj = null;
            Evaluated = false;
            // NoGlobalCache is cleared so the next HashCode read can derive it again from the new
            // text. UseRepeatIndex is not cleared, so it stays true after the text stops
            // mentioning repeatindex.
            NoGlobalCache = false;
        }

        private bool noCache;
        internal bool NoGlobalCache
        {
            get => noCache;
            set
            {
                if (noCache == value)
                    return;
                noCache = value;
                RaisePropertyChanged(nameof(NoGlobalCache));
            }
        }

        private bool useRepeatIndex;
        internal bool UseRepeatIndex
        {
            get => useRepeatIndex;
            set
            {
                if(useRepeatIndex == value)
                    return;
                useRepeatIndex = value;
                RaisePropertyChanged(nameof(UseRepeatIndex));
            }
        }

        /// <summary>
        /// This dictionary is static and shared by all instances and threads. GetOrAdd always
        /// returns the value stored for a key, so concurrent callers with equal keys receive the
        /// same object.
        /// </summary>
        private static ConcurrentDictionary<string, object> LockKeys = new ConcurrentDictionary<string, object>();
        /// <summary>
        /// Compared by reference; it never appears in LockKeys, so it never equals a per-formula
        /// key.
        /// </summary>
        public static readonly object NoCache = new object();
        /// <summary>
        /// Null means the key has not been built since the last Reset.
        /// </summary>
        internal object HashObj = null;
        /// <summary>
        /// Key for sharing evaluation results: equal keys come from one shared object per formula
        /// text, pre-expression and interpreter, while NoCache marks formulas whose value may
        /// change between identical evaluations. Matching is by plain substring, case-insensitive,
        /// so names that merely contain these words also opt out.
        /// </summary>
        internal object HashCode
        {
            get
            {
                if (HashObj == null)
                {

                    // A null part joins as empty. For example, Expression "[Rand]" gives "[rand]",
                    // which contains "rand" and so maps to NoCache.
                    string test = (Expression + PreExpression).ToLower();

                    // This result is not final: the chain below can match again, and the key stays
                    // NoCache either way.
                    if (test.Contains("context."))
                    {
                        HashObj = NoCache;
                    }
                    if (test.Contains("variable."))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("rand"))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("root["))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("blink"))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("maximum"))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("activescreenname"))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("minimum"))
                    {
                        HashObj = NoCache;
                    }
                    else if (test.Contains("changed"))
                    {
                        HashObj = NoCache;
                    }

                    // Repeat-index formulas may still share a key, but are kept out of the global
                    // cache.
                    if (test.Contains("repeatindex"))
                    {
                        // These setters raise PropertyChanged, so reading HashCode can itself send
                        // change notices.
                        UseRepeatIndex = true;
                        NoGlobalCache = true;
                    }

                    // At most one of these branches runs, and each sets the same flag, so the
                    // order of the chain does not change the result.
                    if (test.Contains("drivercarclasscolor"))
                    {
                        NoGlobalCache = true;
                    }
                    else if (test.Contains("drivercarclasstextcolor"))
                    {
                        NoGlobalCache = true;
                    }
                    else if (test.Contains("getleaderboardcarclasscolor"))
                    {
                        NoGlobalCache = true;
                    }
                    else if (test.Contains("getleaderboardcarclasstextcolor"))
                    {
                        NoGlobalCache = true;
                    }

                    // HashObj is still null here only when no NoCache word matched. For example,
                    // Expression "[SpeedKmh]" with no pre-expression under NCalc gives the key
                    // "[speedkmh]||NCalc", which every instance with that formula shares.
                    if (HashObj == null)
                    {
                        // The key mixes lower-cased text with the original-case PreExpression.
                        string key = test + "|" + PreExpression + "|" + this.Interpreter.ToString();
                        // Entries are never removed, so each distinct formula keeps one object for
                        // the process lifetime.
                        HashObj = LockKeys.GetOrAdd(key, (k) => new object());
                    }
                }
                // Later reads return the stored key without scanning again until Reset clears it.
                return HashObj;
            }
        }

        /// <summary>
        /// Reset returns this to null.
        /// </summary>
        [JsonIgnore]
        internal bool? IsDeterminist;

        NCalc.Expression loadedExpression;
        [JsonIgnore]
        internal NCalc.Expression LoadedExpression
        {
            get => loadedExpression;
            set
            {
                // Compares with static object.Equals, so assigning the same instance again raises
                // no notice.
                if (Equals(loadedExpression, value))
                    return;
                loadedExpression = value;
                RaisePropertyChanged(nameof(LoadedExpression));
            }
        }

        /// <summary>
        /// Reset does not touch this value, so it survives formula changes.
        /// </summary>
        int managerHash;
        [JsonIgnore]
        internal int ManagerHash
        {
            get => managerHash;
            set
            {
                if(managerHash == value)
                    return;
                managerHash = value;
                RaisePropertyChanged(nameof(ManagerHash));
            }
        }


        PropertyEntryWrapper simpleProperty;
        [JsonIgnore]
        internal PropertyEntryWrapper SimpleProperty
        {
            get => simpleProperty;
            // Unlike the other cached members, SimpleProperty and Evaluated raise no change
            // notices when set.
            set => simpleProperty = value;
        }

        bool evaluated;
        [JsonIgnore]
        internal bool Evaluated
        {
            get => evaluated;
            set => evaluated = value;
        }

        /// <summary>
        /// This setter does not call Reset, so cached state built under the stored interpreter
        /// remains until the text or the interpreter changes.
        /// </summary>
        private bool forceJavascripT;
        [JsonIgnore]
        public bool ForceJavascript
        {
            get => forceJavascripT;
            internal set
            {
                if (forceJavascripT == value)
                    return;
                forceJavascripT = value;
                RaisePropertyChanged(nameof(UseJavascript));
                RaisePropertyChanged(nameof(SyntaxHighlight));
                RaisePropertyChanged(nameof(ForceJavascript));
            }
        }

        /// <summary>
        /// Reset sets this to null together with the other cached results.
        /// </summary>
        [JsonIgnore]
        internal object LastValue;
        private JsMethod jsMethod;
        [JsonIgnore]
        internal JsMethod JsMethod
        {
            get => jsMethod;
            set
            {
                if(Equals(jsMethod, value))
                    return;
                jsMethod = value;
                RaisePropertyChanged(nameof(JsMethod));
            }
        }

        /// <summary>
        /// Only internal code can change this, and Reset leaves it unchanged.
        /// </summary>
        private int errorCounter;
        [JsonIgnore]
        public int ErrorCounter
        {
            get => errorCounter;
            internal set
            {
                if(errorCounter == value)
                    return;
                errorCounter = value;
                RaisePropertyChanged(nameof(ErrorCounter));
            }
        }

        private string instanceId;

        [JsonIgnore]
        public string InstanceId
        {
            get => instanceId;
            // Private, so SetInstanceId is the only way to assign it.
            private set
            {
                if(string.Equals(instanceId, value, StringComparison.Ordinal))
                    return;
                instanceId = value;
                RaisePropertyChanged(nameof(InstanceId));
            }
        }

        public void SetInstanceId()
        {
            // Assigned once; later calls keep the first id.
            InstanceId = InstanceId ?? Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Marks the event's backing delegate field as not serialized, so subscribers are not
        /// written out by field-based serializers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the invocation is skipped, so raising a notice on an unbound
            // object does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
