/*
 * Simulates the tracking subsystem on port 27017. Commands 1 and 2 return a threat's or an
 * interceptor's position as three big-endian 32-bit integers. Command 5 returns all threat names
 * joined together, and 6 returns a fixed version string. Commands 3 and 4 and every lookup miss
 * get retval 1. Each second, Routine moves the world: destroyed threats stop and are removed after
 * their countdown, other threats steer away from the nearest launched interceptor with random
 * jitter, and launched interceptors advance.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;

namespace MDSharp
{
	public class TrackingSystem : MDS_Subsystem
	{
		
		/// <summary>
		/// Fixed log line written for command 6.
		/// </summary>
		private String version_request_log;
		
		public TrackingSystem(InterceptorCollection interceptors, ThreatCollection threats, StringBuilder text) : base(interceptors, threats, text) {
			
			this.name = "Tracking";
			this.listenPort = 27017;
			
			this.version_request_log = "Sending Tracking Subsystem Version to MDSCSS";
			
			Log("SS", "Tracking Subsystem Message Constructor Call");
		}
		
		protected override void ProcessMessage(Socket handler, int command, String missile, byte[] buffer)
		{
			ThreatData threat = null;
			InterceptorData interceptor = null;
			
			switch (command)
			{
				// Get target location
				case 1 : if (threats.TryGetValue(missile, out threat)) {
						
						Log(missile, "Threat Data Requested");
						
						byte[] buf = new byte[12];
						
						// The cast truncates toward zero, so 123.9 sends 123 and -5.7 sends -5. x,
						// y and z sit at offsets 0, 4 and 8.
						Array.Copy(BitConverter.GetBytes((int)threat.Position.x), 0, buf, 0, 4);
						Array.Copy(BitConverter.GetBytes((int)threat.Position.y), 0, buf, 4, 4);
						Array.Copy(BitConverter.GetBytes((int)threat.Position.z), 0, buf, 8, 4);
						
						// GetBytes gives host byte order; reversing each 4-byte group makes the
						// values big-endian.
						if (BitConverter.IsLittleEndian) {
							Array.Reverse(buf,0, 4);
							Array.Reverse(buf,4, 4);
							Array.Reverse(buf,8, 4);
						}
						
						Send(handler, command, 0, missile, buf);

						return;
					}
				
					break;
					
				case 2 : if (interceptors.TryGetValue(missile, out interceptor)) {
						
						Log(missile, "Interceptor Data Requested");
						
						byte[] buf = new byte[12];
						
						Array.Copy(BitConverter.GetBytes((int)interceptor.Position.x), 0, buf, 0, 4);
						Array.Copy(BitConverter.GetBytes((int)interceptor.Position.y), 0, buf, 4, 4);
						Array.Copy(BitConverter.GetBytes((int)interceptor.Position.z), 0, buf, 8, 4);
						
						if (BitConverter.IsLittleEndian) {
							Array.Reverse(buf,0, 4);
							Array.Reverse(buf,4, 4);
							Array.Reverse(buf,8, 4);
						}
						
						Send(handler, command, 0, missile, buf);
						return;
					}
				
					break;
					
				// Commands 3 and 4 only log, then fall through to retval 1.
				case 3 : 
					
					Log("SS", "Error - Depracated Message #3");
					
					break;
					
				case 4 :
					
					Log("SS", "Error - Depracated Message #4");
					
					break;
					
					
				// This command does not need the frame's name to match any missile.
				case 5 :
					
					Log(missile, "Sending Threat List to MDSCSS");
					
					StringBuilder strbuf = new StringBuilder();
					
					// No separator between names: threats X0, Z1 and Y2 give "X0Z1Y2".
					foreach (var pair in threats) {
						strbuf.Append(pair.Value.ToString());
					}
					
					Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(strbuf.ToString()));
					return;
					
				case 6 :
					
					Log("SS", this.version_request_log);
					
					this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes("Tracking Subsystem Version 0.4"));
					return;
				
			}
			
			
			Send(handler, command, 1, missile, Encoding.UTF8.GetBytes(""));  // Return 1
		}
		
		protected override void Routine(Object state)
		{
			Random rand = new Random();
			
			foreach (var pair in threats)
			{
				ThreatData data = pair.Value;
				
				if (data.Destroyed )
				{
					data.Velocity = new triplet(0,0,0);
					// With countdown 3, the threat is removed on the fourth tick after destruction
					// (2, 1, 0, -1).
					data.countdown--; // Delay
					
					if (data.countdown < 0)
					{
						this.Log(data.ToString(), "Threat Destroyed");
						threats.Remove(data.ToString());
					}
				}
				else {
					
					InterceptorData closest = null;
					
					foreach (var pair2 in interceptors) {
						
						InterceptorData inter = pair2.Value;
						
						if (inter.Launched) {
							
							if (closest == null)
								closest = inter;
							else if ((closest.Position - data.Position).Scalar > (inter.Position - data.Position).Scalar)
								closest = inter;
						}
						
					}

					// With no launched interceptor, Applied_Thrust keeps its last value, which is
					// zero for a new threat.
					if (closest != null) {
						
						// Sign per axis of the vector from interceptor to threat, halved, plus
						// jitter in [-0.5, 0.5) on each axis. A threat at (100,0,50) and an
						// interceptor at (0,10,50) give (0.5,-0.5,0) plus jitter, and Acceleration
						// then scales this by max_thrust.
						data.Applied_Thrust = (data.Position - closest.Position).direction()*0.5 + new triplet(rand.NextDouble()-0.5, rand.NextDouble()-0.5, rand.NextDouble()-0.5);
					}
					
					// Position is updated first, so it uses the velocity this tick started with.
					data.updatePosition();
					data.updateVelocity();
				}
			}
			
			foreach (var pair in interceptors) 
			{
				InterceptorData data = pair.Value;
				
				if(data.Launched)
				{
					data.updatePosition();
					data.updateVelocity();
				}
			}
			
			
			return;
		}
	}
}
