/*
 * Contract for objects that return a sequence of ExposableObject values on request.
 */
using System.Collections;
using System.Collections.Generic;

namespace GameReaderCommon
{
    public interface IExposable
    {
        IEnumerable<ExposableObject> GetValues();
    }
}
