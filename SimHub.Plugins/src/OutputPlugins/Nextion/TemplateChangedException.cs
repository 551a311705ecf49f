/*
 * Exception type with the four usual constructors, including the protected serialization
 * constructor that a [Serializable] exception needs so it can be rebuilt from SerializationInfo;
 * it adds no members of its own.
 */
using System; 
using System.Runtime.Serialization; 
namespace SimHub.Plugins.OutputPlugins.Nextion
{
    [Serializable]
    class TemplateChangedException : Exception
    {
        public TemplateChangedException()
        {
        }

        public TemplateChangedException(string message)
          : base(message)
        {
        }

        public TemplateChangedException(string message, Exception innerException)
          : base(message, innerException)
        {
        }

        protected TemplateChangedException(SerializationInfo info, StreamingContext context)
          : base(info, context)
        {
        }
    }
}
