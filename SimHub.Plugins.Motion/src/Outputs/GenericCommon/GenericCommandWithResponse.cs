/*
 * A command that can also wait for a reply: the reply pattern in WaitForMessage is parsed into
 * parts whenever it changes, and GetWaitForString turns those parts into the expected reply
 * string. MustWaitForMessage and WaitForDelay are notifying settings stored with it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using SimHub.Plugins.Motion.Geometry;

namespace SimHub.Plugins.Motion.Outputs.GenericCommon
{
    public class GenericCommandWithResponse : GenericCommand
    {
        public GenericCommandWithResponse(bool acceptAxisValue) : base(acceptAxisValue)
        {
        }

        /// <summary>
        /// Not serialized; rebuilt from WaitForMessage by its setter, including when the message is
        /// set during deserialization. Each change replaces the collection instance rather than
        /// editing it.
        /// </summary>
        [JsonIgnore]
        public ObservableCollection<ICommandParserPart> WaitForParserResult { get;private set; } = new();

        public void OnWaitForMessageChanged()
        {
            WaitForParserResult = new ObservableCollection<ICommandParserPart>(ParseCommand(WaitForMessage));
        }

        internal string GetWaitForString(IGenericProtocolDefinition definition, Func<int, double> getAxisValue, List<KeyValuePair<string,object>> list, CompositeGeometryResult geometry)
        {
            // Concatenates the bytes of every part, each given a context built from the axis
            // getter, geometry and list, then maps each byte to the char with the same code, so
            // bytes 0 to 255 map one to one to chars.
            List<byte> byteList = new List<byte>(20);
            foreach (var commandParserPart in WaitForParserResult)
            {
                byteList.AddRange(commandParserPart.GetBytes(definition,new ProtcolContext(getAxisValue, geometry, list)));
            }

            return new(byteList.Select(i => (char)i).ToArray());
        }
        
        private bool _mustWaitForMessage;
        private string _waitForMessage;
        private int _waitForDelay = 5000;

        public bool MustWaitForMessage
        {
            get => _mustWaitForMessage;
            set
            {
                // Setters return early on unchanged values so no redundant PropertyChanged is
                // raised.
                if (Equals(_mustWaitForMessage, value))
                {
                    return;
                }
                
                _mustWaitForMessage = value;
                OnPropertyChanged(nameof(MustWaitForMessage));
            }
        }
        
        public string WaitForMessage
        {
            get => _waitForMessage;
            set
            {
                // Ordinal comparison, so only an exact text change triggers a reparse; assigning
                // the same text does nothing.
                if (string.Equals(_waitForMessage, value, StringComparison.Ordinal))
                {
                    return;
                }
                
                _waitForMessage = value;
                OnWaitForMessageChanged();
                OnPropertyChanged(nameof(WaitForMessage));
            }
        }
       
        
        public int WaitForDelay
        {
            get => _waitForDelay;
            set
            {
                if (Equals(_waitForDelay, value))
                {
                    return;
                }
                
                _waitForDelay = value;
                OnPropertyChanged(nameof(WaitForDelay));
            }
        }
    }
}
