using System.Globalization;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MDSharp.Tests
{
    public class MissileTests
    {
        // MainWindow.loadScenario reads these fields back from a saved scenario.
        [Fact]
        public void ScenarioTextParsesIntoTheFieldsLoadScenarioReads()
        {
            // A culture with a comma decimal separator must still give JSON numbers.
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;

            JObject interceptor = JObject.Parse(string.Join("\n", new InterceptorData("B9", 12.5, -3.25, 7).getScenarioText()));
            Assert.Equal("B9", interceptor["ID"].ToString());
            Assert.Equal(12.5, (double)interceptor["Position"]["x"]);
            Assert.Equal(-3.25, (double)interceptor["Position"]["y"]);
            Assert.Equal(7, (double)interceptor["Position"]["z"]);

            JObject threat = JObject.Parse(string.Join("\n", new ThreatData("Y9", 1, 2, 3, 4.5, -5, 6).getScenarioText()));
            Assert.Equal("Y9", threat["ID"].ToString());
            Assert.Equal(3, (double)threat["Position"]["z"]);
            Assert.Equal(4.5, (double)threat["Velocity"]["x"]);
            Assert.Equal(-5, (double)threat["Velocity"]["y"]);
        }

        // Threats steer along direction(); a zero component gives no push on that axis.
        [Fact]
        public void DirectionTakesTheSignOfEachComponent()
        {
            Assert.Equal(new triplet(-1, 0, 1), new triplet(-3, 0, 2).direction());
        }
    }
}
