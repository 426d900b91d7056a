/*
 * Groups a scenario name with an interceptor collection and a threat collection, all set by the
 * constructor and changeable afterward through public setters.
 */
namespace MDSharp
{
    public class ScenarioData
    {

        public string name { get; set; }
        public InterceptorCollection interceptors { get; set; }
        public ThreatCollection threats { get; set; }

        public ScenarioData(string name, InterceptorCollection interceptors, ThreatCollection threats)
        {
            this.name = name;
            this.interceptors = interceptors;
            this.threats = threats;
        }
    }
}
