/*
 * Simulates the safety subsystem on port 27015. It answers interceptor commands and runs a
 * watchdog. Command 1 arms safety, 2 disarms it unless the interceptor is launched, and 3 takes a
 * rising watchdog count. For launched interceptors, 4 enables detonation and 5 marks destruction,
 * while 6 returns the version text. Any command that is unknown, names no interceptor or fails its
 * checks gets retval 1. Once a second, Routine destroys any armed interceptor that had no accepted
 * watchdog since the previous tick.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Text;

namespace MDSharp
{
	public class SafetySystem : MDS_Subsystem
	{
		public SafetySystem(InterceptorCollection interceptors, ThreatCollection threats, StringBuilder text) : base(interceptors, threats, text) {
			
			this.name = "Safety";
			this.listenPort = 27015;
			
			Log("SS", "Safety Subsystem Message Constructor Call");
		}
	
		protected override void ProcessMessage(Socket handler, int command, String missile, byte[] buffer)
		{
			InterceptorData data = null;
			
			switch (command)
			{
				// Start - Start watchdog timer, send 0 if successful
				case 1:	if ( interceptors.TryGetValue(missile, out data)) {
						
							this.Log(missile, "Safety Activated");
							
							data.Safety_Active = true;
							// Counts as the first watchdog, so the next tick does not destroy the
							// interceptor at once.
							data.watchdog_received = true;
							
							this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes("")); // Return 0
							
							return;
						}
					
					break;
					
				// End - Stop watchdog timer and send 0 if successful
				case 2 : if (interceptors.TryGetValue(missile, out data)) {
						
						// A launched interceptor stays armed, but the reply is still 0.
						if (!data.Launched)
						{
							
							this.Log(missile, "Safety Deactivated");
							
							data.Safety_Active = false;
						}
						
						this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
						
						return;
					}
					
					break;
					
				// Watchdog - Verify value is counting up
				case 3 : if (interceptors.TryGetValue(missile, out data) ) {
					
						// When safety is not active, the frame falls through to a retval 1 without
						// logging.
						if (data.Safety_Active) {
							
							// The count is a 4-byte big-endian integer; any other length is
							// rejected.
							if (buffer.Length == 4) {
								// This reverses the caller's buffer in place.
								if (BitConverter.IsLittleEndian)
									Array.Reverse(buffer);
								
								int val = BitConverter.ToInt32(buffer, 0);
								
								// The count must rise strictly: after 5 is stored, another 5 is
								// rejected and 6 is accepted. A larger jump is also accepted.
								if (val > data.Watchdog_Value) {
									
									data.Watchdog_Value = val;
									data.watchdog_received = true;
									
									Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
									return;
								}
								else {
									Log(data.Name, "Error: Watchdog Value Incorrect");
								}
								
							}
							else {
								Log(missile, "Error: Incorrect Buffer Length");
							}
						}
					}
					else {
						// I don't know what interceptor this is.. issue some error
						Log(missile, "Error: Invalid Interceptor ID");
					}
					
					break;
					
				case 4 : if (interceptors.TryGetValue(missile, out data)) {
						if (data.Launched)
						{
							this.Log(missile, "Safety Enabled for Detonation");
							data.detonate_enable = true;
							this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
							return;
						}
					}
					
					break;
					
				case 5 : if (interceptors.TryGetValue(missile, out data)) {
						if (data.Launched)
						{
							this.Log(missile, "Safety Missile Destroyed");
							
							data.Destroyed = true;
							
							this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
							return;
						}
					}
					
					break;
					
				
				case 6 : if (interceptors.TryGetValue(missile, out data)) {
						
						this.Log("SS", "Sending Safety Subsystem Version to MDSCSS");
						
						// Safety_Version is sent as the UTF-8 text payload.
						this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(data.Safety_Version));

						return;
					}
					
					break;
			}
			
			
			// Shared failure reply for every case that breaks out of the switch.
			Send(handler, command, 1, missile, Encoding.UTF8.GetBytes(""));  // Return 1
		}
		
		protected override void Routine(Object state)
		{
			foreach (var pair in interceptors)
			{
				InterceptorData data = pair.Value;
				
				if (data.Safety_Active) {
					
					// Commands 1 and 3 set this flag and each tick clears it. The client must
					// therefore get a watchdog accepted between two ticks, about once a second, or
					// the interceptor is destroyed.
					if (!data.watchdog_received) {
						
						Log(data.ToString(), "Interceptor Destroyed By Watchdog");
						data.Destroyed = true;
						data.Safety_Active = false;
					}
					else {
						data.watchdog_received = false;
					}
				}
			}
		}
	}
}
