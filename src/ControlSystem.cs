/*
 * Network-side control of interceptors. ControlSystem decodes numbered commands that name an
 * interceptor by key, reads or changes entries in the interceptor and threat collections passed to
 * its base constructor, and replies through Send with the command, a status code and a payload.
 * Status 0 marks success, 2 marks an unknown interceptor for most commands, and 1 covers anything
 * that falls out of the switch, including an unknown command. Routine advances the burn timers of
 * launched interceptors. The public Add, Remove, get and customize methods edit the same
 * collections directly, so those edits and incoming commands act on one shared set of entries.
 * StateObject bundles a socket, a 1024-byte receive buffer and a text accumulator.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Net.Sockets;
using System.Text;
using System.Collections.Concurrent;


namespace MDSharp
{
// State object for reading client data asynchronously
    public class StateObject
    {

        // Client  socket.  
        public Socket workSocket = null;

        // Size of receive buffer.  
        public const int BufferSize = 1024;

        // Receive buffer.  
        public byte[] buffer = new byte[BufferSize];

        // Received data string.  
        public StringBuilder sb = new StringBuilder();

    }

    public class ControlSystem : MDS_Subsystem
    {

        /// <summary>
        /// The subsystem's name and listen port are set after the base constructor has run with the
        /// shared collections and the text builder.
        /// </summary>
        public ControlSystem(InterceptorCollection interceptors, ThreatCollection threats, StringBuilder text) : base(interceptors, threats, text)
        {
            name = "Control";
            listenPort = 27016;
            Log("SS", "Control Subsystem Message Constructor Call");
        }
        
        /// <summary>
        /// Encodes a thrust fraction as four flag bytes starting at index, setting one more leading
        /// byte to 1 for each quarter exceeded. For example, 0.6 is above 0.5 but not above 0.75,
        /// so it writes 1,1,1,0. Any value of 0 or below writes all zeros, and anything above 0.75,
        /// including values over 1, writes all ones. The caller must leave four bytes of room after
        /// index.
        /// </summary>
        void LoadThrustBytes(byte[] bytes, int index, double percentage)
        {
            if (percentage > 0.75)
            {
                bytes[index] = 1;
                bytes[index + 1] = 1;
                bytes[index + 2] = 1;
                bytes[index + 3] = 1;
            }
            else if (percentage > 0.5)
            {
                bytes[index] = 1;
                bytes[index + 1] = 1;
                bytes[index + 2] = 1;
                bytes[index + 3] = 0;
            }
            else if (percentage > 0.25)
            {
                bytes[index] = 1;
                bytes[index + 1] = 1;
                bytes[index + 2] = 0;
                bytes[index + 3] = 0;
            }
            else if (percentage > 0.0)
            {
                bytes[index] = 1;
                bytes[index + 1] = 0;
                bytes[index + 2] = 0;
                bytes[index + 3] = 0;
            }
            else
            {
                bytes[index] = 0;
                bytes[index + 1] = 0;
                bytes[index + 2] = 0;
                bytes[index + 3] = 0;
            }
        }
        
        /// <summary>
        /// Dispatches one request: command selects the action, missile is the interceptor key, and
        /// buffer carries any payload. Branches that reply themselves return; branches that break
        /// fall through to the status 1 reply after the switch.
        /// </summary>
        protected override void ProcessMessage(Socket handler, int command, string missile, byte[] buffer)
        {
                        InterceptorData value = null;

            switch (command)
            {
                //Launch
                case 1:
                    // A launch needs both Safety_Active and Ready. On failure, and also for an
                    // unknown key, the break leads to the generic status 1 reply rather than the
                    // status 2 that other commands use.
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        if (value.Safety_Active && value.Ready)
                        {
                            Log(missile, "Launching Interceptor");
                            value.Launched = true;
                            this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
                            return;
                        }
                        else
                        {
                            Log(missile, "Error: Launch Failed. Safety system not active or interceptor already launched.");
                        }
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                    }
                    break;
                //SetDuration
                case 2:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        // The payload must be exactly 48 bytes: twelve 4-byte integers, six burn
                        // times followed by six thrust levels, with each axis giving its positive
                        // value and then its negative value.
                        if (buffer.Length == 48)
                        {
                            triplet p_time = new triplet(0, 0, 0);
                            triplet n_time = new triplet(0, 0, 0);
                            triplet p_thrust = new triplet(0, 0, 0);
                            triplet n_thrust = new triplet(0, 0, 0);

                            // Each field is byte-reversed in place before BitConverter reads it,
                            // turning big-endian input into the little-endian order BitConverter
                            // uses on little-endian hosts. The caller's buffer is left modified.
                            Array.Reverse(buffer, 0, 4);
                            Array.Reverse(buffer, 4, 4);
                            Array.Reverse(buffer, 8, 4);
                            Array.Reverse(buffer, 12, 4);
                            Array.Reverse(buffer, 16, 4);
                            Array.Reverse(buffer, 20, 4);
                            Array.Reverse(buffer, 24, 4);
                            Array.Reverse(buffer, 28, 4);
                            Array.Reverse(buffer, 32, 4);
                            Array.Reverse(buffer, 36, 4);
                            Array.Reverse(buffer, 40, 4);
                            Array.Reverse(buffer, 44, 4);

                            // Offsets interleave the two directions per axis: 0 and 4 hold x
                            // positive and negative time, 8 and 12 hold y, and 16 and 20 hold z.
                            // The thrust block repeats that pattern from offset 24.
                            p_time.x = BitConverter.ToInt32(buffer, 0);
                            n_time.x = BitConverter.ToInt32(buffer, 4);
                            p_time.y = BitConverter.ToInt32(buffer, 8);
                            n_time.y = BitConverter.ToInt32(buffer, 12);
                            p_time.z = BitConverter.ToInt32(buffer, 16);
                            n_time.z = BitConverter.ToInt32(buffer, 20);
                            p_thrust.x = BitConverter.ToInt32(buffer, 24);
                            n_thrust.x = BitConverter.ToInt32(buffer, 28);
                            p_thrust.y = BitConverter.ToInt32(buffer, 32);
                            n_thrust.y = BitConverter.ToInt32(buffer, 36);
                            p_thrust.z = BitConverter.ToInt32(buffer, 40);
                            n_thrust.z = BitConverter.ToInt32(buffer, 44);

                            value.Positive_Time = p_time;
                            value.Negative_Time = n_time;
                            // Thrust levels are passed through SetBounds(0, 4) and divided by 4.0
                            // before being stored as the interceptor's positive and negative
                            // thrust, which Routine later rescales on each pass.
                            value.positive_thrust = (p_thrust.SetBounds(0, 4) / 4.0);
                            value.negative_thrust = (n_thrust.SetBounds(0, 4) / 4.0);

                            this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
                            return;
                        }
                        else
                        {
                            Log(missile, "Error: Incorrect Buffer Length");
                        }
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));
                        return;
                    }
                    break;
                //Detonate
                case 3:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        // Only a launched interceptor detonates, yet a known key gets status 0
                        // either way. Each threat whose distance from the interceptor is below
                        // Detonation_Radius is marked Destroyed, so a threat exactly at the radius
                        // survives. The console lines trace positions and distances truncated to
                        // integers.
                        if (value.Launched)
                        {
                            value.Detonated = true;
                            Log(missile, "Detonating Interceptor");

                            System.Console.WriteLine("{0:D},{1:D},{2:D} Interceptor", (int)value.Position.x, (int)value.Position.y, (int)value.Position.z);

                            foreach (ThreatData t in threats.Values)
                            {
                                System.Console.WriteLine("{0:D},{1:D},{2:D} Threat", (int)t.Position.x, (int)t.Position.y, (int)t.Position.z);
                                System.Console.WriteLine("{0:D} Distance", (int)(t.Position - value.Position).Scalar);
                                if ((t.Position - value.Position).Scalar < value.Detonation_Radius)
                                {
                                    t.Destroyed = true;
                                    System.Console.WriteLine("Threat Destroyed");
                                }
                            }
                        }

                        this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
                        return;
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));

                    }
                    return;
                //Self Destruct
                case 4:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        // As with detonation, self-destruct takes effect only after launch, but
                        // any known key is answered with status 0.
                        if (value.Launched)
                        {
                            Log(missile, "Initiating Interceptor Self-Destruction");
                            value.Destroyed = true;
                        }
                        this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(""));
                        return;
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));
                    }
                    return;
                //LIST
                case 5:
                    Log("SS", "Sending Interceptor List to MDSCSS");
                    // Interceptor strings are joined with nothing added between them, so any
                    // separation must come from InterceptorData.ToString. An empty collection
                    // sends an empty payload.
                    StringBuilder builder = new StringBuilder();

                    foreach (InterceptorData iid in interceptors.Values)
                    {
                        builder.Append(iid.ToString());
                    }
                    this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(builder.ToString()));
                    return;
                //STATE
                case 6:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        Log(missile, "Sending Interceptor State to MDSCSS");
                        // Reply layout: byte 0 is the state code (1 for Ready, 2 for Launched, 0
                        // for any other State_String). Six four-byte thrust groups follow at
                        // offsets 1, 5, 9, 13, 17 and 21, for x positive, x negative, then y, then
                        // z, making 25 bytes in all.
                        byte[] buf = new byte[25];
                        switch (value.State_String)
                        {
                            case "Ready":
                                {
                                    buf[0] = 1;
                                    LoadThrustBytes(buf, 1, value.Pos_Applied_Thrust.x);
                                    LoadThrustBytes(buf, 5, value.Neg_Applied_Thrust.x);
                                    LoadThrustBytes(buf, 9, value.Pos_Applied_Thrust.y);
                                    LoadThrustBytes(buf, 13, value.Neg_Applied_Thrust.y);
                                    LoadThrustBytes(buf, 17, value.Pos_Applied_Thrust.z);
                                    LoadThrustBytes(buf, 21, value.Neg_Applied_Thrust.z);
                                    break;
                                }
                            case "Launched":
                                {    
                                    buf[0] = 2;
                                    LoadThrustBytes(buf, 1, value.Pos_Applied_Thrust.x);
                                    LoadThrustBytes(buf, 5, value.Neg_Applied_Thrust.x);
                                    LoadThrustBytes(buf, 9, value.Pos_Applied_Thrust.y);
                                    LoadThrustBytes(buf, 13, value.Neg_Applied_Thrust.y); 
                                    LoadThrustBytes(buf, 17, value.Pos_Applied_Thrust.z);
                                    LoadThrustBytes(buf, 21, value.Neg_Applied_Thrust.z);
                                    break;
                                }
                            // Any other state reports zero thrust in every group, whatever the
                            // applied thrust values are.
                            default:
                                {    
                                    buf[0] = 0;
                                    LoadThrustBytes(buf, 1, 0);
                                    LoadThrustBytes(buf, 5, 0);
                                    LoadThrustBytes(buf, 9, 0);
                                    LoadThrustBytes(buf, 13, 0);
                                    LoadThrustBytes(buf, 17, 0);
                                    LoadThrustBytes(buf, 21, 0);
                                    break;
                                }
                        }
                        
                        this.Send(handler, command, 0, missile, buf);
                        return;
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));
                    }

                    return;
                //LAUNCH SITE
                case 7:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        Log(missile, "Sending Launch Site to MDSCSS");
                        // Launch site coordinates are truncated to int and sent as three 4-byte
                        // big-endian values. The reversal happens only on little-endian hosts,
                        // since GetBytes already gives big-endian order on big-endian hosts.
                        byte[] ls = new byte[12];
                        Array.Copy(BitConverter.GetBytes((int)value.launch_site.x), 0, ls, 0, 4);
                        Array.Copy(BitConverter.GetBytes((int)value.launch_site.y), 0, ls, 4, 4);
                        Array.Copy(BitConverter.GetBytes((int)value.launch_site.z), 0, ls, 8, 4);
                        if (BitConverter.IsLittleEndian)
                        {
                            Array.Reverse(ls, 0, 4);
                            Array.Reverse(ls, 4, 4);
                            Array.Reverse(ls, 8, 4);
                        }
                        this.Send(handler, command, 0, missile, ls);
                        return;
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));    
                    }
                    return;
                //GET CONTROL SYSTEM VERSION
                case 8:
                    Log(missile, "Sending Control System Version to MDSCSS");
                    // This reply needs no interceptor lookup, so the missile key is only echoed
                    // back.
                    this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes("Missile Subsystem Version 0.1"));
                    return;
                //GET MISSILE FIRMWARE VERSION
                case 9:
                    if (interceptors.TryGetValue(missile, out value))
                    {
                        Log(missile, "Sending Missile Firmware Version to MDSCSS");
                        this.Send(handler, command, 0, missile, Encoding.UTF8.GetBytes(value.Missile_Version));
                        return;
                    }
                    else
                    {
                        Log(missile, "Error: Invalid Interceptor ID");
                        this.Send(handler, command, 2, missile, Encoding.UTF8.GetBytes(""));
                    }
                    return;
                // Unknown command numbers reach the status 1 reply that follows the switch.
                default:
                    break;
            }
            //send error response
            this.Send(handler, command, 1, missile, Encoding.UTF8.GetBytes(""));
        }

        /// <summary>
        /// For each launched interceptor, thrust is multiplied by its time triplet's PositiveMask,
        /// and that same mask is then subtracted from the time, so burn time and thrust change
        /// together on every call. The multiply uses the time before it is reduced. Interceptors
        /// that are not launched are left untouched.
        /// </summary>
        protected override void Routine(Object state)
        {
            foreach (InterceptorData id in interceptors.Values)
            {
                if (id.Launched)
                {
                    id.positive_thrust *= id.Positive_Time.PositiveMask;
                    id.negative_thrust *= id.Negative_Time.PositiveMask;
                    id.Positive_Time -= id.Positive_Time.PositiveMask;
                    id.Negative_Time -= id.Negative_Time.PositiveMask;
                }
            }
        }
        public void AddInterceptor(string key, InterceptorData value)
        {
            // Add and Remove act on the shared collections, so entries appear to, or vanish from,
            // network commands at once.
            interceptors.Add(key, value);
        }

        public void RemoveInterceptor(string key)
        {
            interceptors.Remove(key);
        }

        public void AddThreat(string key, ThreatData value)
        {
            threats.Add(key, value);

        }

        public void RemoveThreat(string key)
        {
            threats.Remove(key);
        }

        /// <summary>
        /// Returns null when the key is absent, because TryGetValue leaves the out value at its
        /// default; callers must check the result before use.
        /// </summary>
        public InterceptorData getInterceptor(string id)
        {
            InterceptorData ID;
            interceptors.TryGetValue(id, out ID);
            return ID;
        }

        /// <summary>
        /// Replaces the entry under id by removing it and then adding the new value under the same
        /// key.
        /// </summary>
        public void customizeInterceptor(string id, InterceptorData value)
        {
            interceptors.Remove(id);
            interceptors.Add(id, value);
        }
        /// <summary>
        /// Like getInterceptor, this returns null for an unknown id.
        /// </summary>
        public ThreatData getThreat(string id)
        {
            ThreatData TD;
            threats.TryGetValue(id, out TD);
            return TD;
        }

        /// <summary>
        /// Uses the same remove-then-add replacement as customizeInterceptor, here for threats.
        /// </summary>
        public void customizeThreat(string id, ThreatData value)
        {
            threats.Remove(id);
            threats.Add(id, value);
        }

    }

}
