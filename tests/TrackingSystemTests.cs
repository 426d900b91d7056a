using System;
using System.Threading;
using Xunit;

namespace MDSharp.Tests
{
    [Collection("Stations")]
    public class TrackingSystemTests
    {
        private readonly StationsFixture stations;

        public TrackingSystemTests(StationsFixture stations)
        {
            this.stations = stations;
        }

        [Fact]
        public void ReportsPositionsThreatListAndVersion()
        {
            // Type Q has no thrust, so with no velocity this threat stands still.
            ThreatData threat = new ThreatData("Q1", 1234.7, -55.2, 3000, 0, 0, 0);
            InterceptorData interceptor = new InterceptorData("B4", -700.6, 250.2, 0);
            stations.Threats.Add(threat.Name, threat);
            stations.Interceptors.Add(interceptor.Name, interceptor);

            Reply threatPosition = Frames.Request(stations.TrackingClient, 1, "Q1");
            Assert.Equal(0, threatPosition.Result);
            Assert.Equal(Frames.Ints(1234, -55, 3000), threatPosition.Payload);

            Reply interceptorPosition = Frames.Request(stations.TrackingClient, 2, "B4");
            Assert.Equal(0, interceptorPosition.Result);
            Assert.Equal(Frames.Ints(-700, 250, 0), interceptorPosition.Payload);

            Reply list = Frames.Request(stations.TrackingClient, 5, "--");
            Assert.Equal(0, list.Result);
            Assert.Contains("Q1", list.Text);

            Assert.Equal("Tracking Subsystem Version 0.4", Frames.Request(stations.TrackingClient, 6, "--").Text);

            Assert.Equal(1, Frames.Request(stations.TrackingClient, 3, "Q1").Result);
        }

        [Fact]
        public void RoutineMovesALaunchedInterceptorEachTick()
        {
            InterceptorData data = new InterceptorData("A7", -50000, 50000, 0);
            data.Velocity = new triplet(10, 0, 0);
            data.positive_thrust = new triplet(0.5, 0, 0);
            data.Positive_Time = new triplet(100, 0, 0);
            data.Launched = true;
            stations.Interceptors.Add(data.Name, data);

            // Start right after a tick, so the values read belong to one tick.
            triplet start = data.Position;
            Assert.True(Frames.WaitFor(() => data.Position != start));
            Thread.Sleep(200);
            triplet p0 = data.Position;
            triplet v0 = data.Velocity;

            Assert.True(Frames.WaitFor(() => data.Position != p0));
            Thread.Sleep(200);

            // Type A: thrust 0.5 * 8 = 4 on x, drag 0.03 on x.
            Assert.Equal(p0.x + v0.x + 2, data.Position.x, 9);
            Assert.Equal((v0.x + 4) * (1 - 0.03), data.Velocity.x, 9);
            Assert.Equal(p0.y, data.Position.y);
        }

        [Fact]
        public void RoutineRemovesADestroyedThreatOnceItsCountdownRunsOut()
        {
            ThreatData threat = new ThreatData("X3", -100000, -100000, 0, 5, 5, 5);
            threat.Destroyed = true;
            threat.countdown = 1;
            stations.Threats.Add(threat.Name, threat);

            ThreatData found;
            Assert.True(Frames.WaitFor(() => !stations.Threats.TryGetValue("X3", out found)));
            Assert.Equal(new triplet(0, 0, 0), threat.Velocity);
            Assert.Equal(new triplet(-100000, -100000, 0), threat.Position);
        }
    }
}
