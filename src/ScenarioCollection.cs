/*
 * A string-to-string ObservableConcurrentDictionary with only a parameterless constructor.
 */
using System.Collections.Concurrent;

namespace MDSharp
{
    public class ScenarioCollection : ObservableConcurrentDictionary<string, string>
    {
        public ScenarioCollection() : base() { } // constructor
    }
}
