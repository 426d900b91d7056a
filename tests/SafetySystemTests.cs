using Xunit;

namespace MDSharp.Tests
{
    [Collection("Stations")]
    public class SafetySystemTests
    {
        private readonly StationsFixture stations;

        public SafetySystemTests(StationsFixture stations)
        {
            this.stations = stations;
        }

        [Fact]
        public void ArmsTakesACountingWatchdogDisarmsAndReportsItsVersion()
        {
            InterceptorData data = new InterceptorData("B1", 0, 0, 0);
            stations.Interceptors.Add(data.Name, data);

            Reply arm = Frames.Request(stations.SafetyClient, 1, "B1");
            Assert.Equal(1, arm.Command);
            Assert.Equal("B1", arm.Name);
            Assert.Equal(0, arm.Result);
            Assert.True(data.Safety_Active);

            Assert.Equal(0, Frames.Request(stations.SafetyClient, 3, "B1", Frames.Ints(5)).Result);
            Assert.Equal(1, Frames.Request(stations.SafetyClient, 3, "B1", Frames.Ints(5)).Result);
            Assert.Equal(0, Frames.Request(stations.SafetyClient, 3, "B1", Frames.Ints(6)).Result);
            Assert.Equal(6, data.Watchdog_Value);

            Assert.Equal(0, Frames.Request(stations.SafetyClient, 2, "B1").Result);
            Assert.False(data.Safety_Active);

            Reply version = Frames.Request(stations.SafetyClient, 6, "B1");
            Assert.Equal(0, version.Result);
            Assert.Equal("Safety Version 0.7", version.Text);
        }

        [Fact]
        public void RoutineDestroysAnArmedInterceptorThatSendsNoWatchdog()
        {
            InterceptorData data = new InterceptorData("B2", 0, 0, 0);
            stations.Interceptors.Add(data.Name, data);

            Assert.Equal(0, Frames.Request(stations.SafetyClient, 1, "B2").Result);

            Assert.True(Frames.WaitFor(() => data.Destroyed));
            Assert.False(data.Safety_Active);
        }
    }
}
