/*
 * Declares the exceptions used around game data reads and the abstract reader contract that
 * concrete readers such as the AMS shared-memory reader implement.
 */
using System;
using GameReaderCommon;

namespace RfactorReader
{
    [Serializable]
    public class GameDataReadException : Exception
    {
        public Exception cause;
        public string message;


        /// <summary>
        /// Message and cause go only into the public fields, not to the base Exception, so
        /// Exception.Message and InnerException keep their defaults.
        /// </summary>
        public GameDataReadException(string message, Exception cause)
        {
            this.message = message;
            this.cause = cause;
        }

        public GameDataReadException(string message)
        {
            this.message = message;
        }
    }

    public class GameDataCorruptionException : Exception
    {
        public GameDataCorruptionException() : base()
        {
        }
    }

    public abstract class GameDataReader
    {
        public bool Initialise()
        {
            return InitialiseInternal();
        }

        protected abstract bool InitialiseInternal();

        /// <summary>
        /// Returns an untyped result; AutomobilistaManager casts it to AMSStructWrapper.
        /// </summary>
        public abstract object ReadGameData(bool forSpotter);

        public abstract void Dispose();
   
    }
}
