using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;

namespace MDSharp
{
	
	public abstract class MDS_Subsystem
	{
		public delegate void StringAction(string text);
		
		/// <summary>
		/// Called once per complete frame, on the receive thread, with the command byte, the
		/// two-character name from bytes 1-2 and the payload; implementations reply through Send.
		/// </summary>
		protected abstract void ProcessMessage(Socket handler, int command, string missile, byte[] buffer);
		protected abstract void Routine(Object state);
		
		private Socket listener;
		private Boolean continueAccept;
		
		protected String name;
		
		protected InterceptorCollection interceptors;
		protected ThreatCollection threats;
		protected System.Collections.Generic.List<String> scenarios;
		
		protected int listenPort;
		
		/// <summary>
		/// Reassembly buffer for frames split across reads. messageIndex counts its valid bytes,
		/// and a partial frame stays here until the rest arrives.
		/// </summary>
		protected byte[] message;
		protected int messageIndex;
		
		private System.Threading.Timer timer;
		
		protected StringBuilder log;
		
		public MDS_Subsystem(InterceptorCollection interceptors, ThreatCollection threats, StringBuilder text)
		{
			this.interceptors = interceptors;
			this.threats = threats;
			// The timer is created idle; it only starts firing when Start calls Change.
			this.timer = new Timer(Routine);
			this.log = text;
			this.message = new byte[1024];
			messageIndex = 0;
		}
		
		public void Start()
		{
			Console.WriteLine("Start()");
			
			continueAccept = true;
			StartListening();
			
			// Fire Routine at once, then every 1000 ms on a thread-pool thread.
			timer.Change(0,1000);
			Log("SS", "Simulated Subsystem Operation Start");
		}
		
		public void Stop()
		{
			// -1 disables the timer. continueAccept is only checked between Receive calls, so the
			// receive loop ends only after its current Receive returns.
			timer.Change(-1,-1);
			
			continueAccept = false;
			
			return;
		}
		
		// Basic socket server
		private void StartListening()
		{
			IPEndPoint serverEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), this.listenPort);
			
			listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
			
			// Bind Socket and Listen
			try
			{
				listener.Bind(serverEndPoint);
				listener.Listen(100);
				
				Log("SS", "Waiting for connection from MDSCSS.");
				
				// Only one accept is posted, so each Start serves one connection; AcceptCallback
				// closes the listener when that connection ends.
				listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);
			}
			catch(Exception e )
			{
				this.Log("Error", e.ToString());
				listener.Close();
			}
		}
		
		private void AcceptCallback(IAsyncResult ar)
		{
			Socket listener = (Socket) ar.AsyncState;
			Socket handler = listener.EndAccept(ar);
			
			this.Log("Socket", "Connected to MDSCSS");
			
			StateObject state = new StateObject();
			state.workSocket = handler;
			
			while (continueAccept)
			{
				int bytesRead = 0;
				
				try {
					// Receive blocks this callback thread. A return of 0 bytes means the peer
					// closed, which ends the loop below.
					bytesRead = handler.Receive(state.buffer, 0, StateObject.BufferSize, 0); // Read all
				}
				catch(Exception e) {
					this.Log("Error", e.ToString());
					break;
				}
				
				
				if (bytesRead > 0) {
					
					this.Read(state, bytesRead);
				}
				else {
					break;
				}
			}
			
			handler.Close();
			listener.Close();
		}
		
		/// <summary>
		/// Frame layout: byte 0 command, bytes 1-2 UTF-8 name, bytes 3-4 big-endian payload length,
		/// then the payload. Example: 01 'X' '0' 00 03 p q r gives command 1, name "X0" and a
		/// 3-byte payload, and removes 8 bytes from the front of message.
		/// </summary>
		private void Read(StateObject state, int bytesRead)
		{
			Socket handler = state.workSocket;
			
			// Shift input to buffer, growing it when a frame is longer than it
			if (messageIndex + bytesRead > message.Length)
				Array.Resize(ref message, messageIndex + bytesRead);
			Array.Copy(state.buffer, 0, message, messageIndex, bytesRead);
			messageIndex += bytesRead;
			
			// Handle each whole frame; to leave early, we must have at least the minimum request
			while (messageIndex >= 5) {
				
				// Get command
				byte[] intbuffer = new byte[] {0,0,0, message[0]};
				
				// With the byte placed last and read big-endian, the result is exactly message[0],
				// in the range 0 to 255.
				if (BitConverter.IsLittleEndian) Array.Reverse(intbuffer);
				
				int command = BitConverter.ToInt32(intbuffer, 0);
				
				// Get missile name
				String missileName = Encoding.UTF8.GetString(message, 1, 2);
				
				// Get Length
				intbuffer = new byte[] {0,0,message[3], message[4]};
				
				if (BitConverter.IsLittleEndian) Array.Reverse(intbuffer);

				// length = message[3]*256 + message[4]; for example, 01 02 gives 258.
				int length = BitConverter.ToInt32(intbuffer, 0);
				
				// Check buffer
				if (messageIndex >= 5+length) {
					byte[] buffer = new byte[length];
					
					Array.Copy(message, 5, buffer, 0, length);
					
					// Remove extra off end
					Array.Copy(message, length + 5, message, 0, messageIndex - (length + 5));
					messageIndex -= (length + 5);
					
					ProcessMessage(handler, command, missileName, buffer);
				}
				else {
					// Partial frame: keep the bytes and wait for the next Read to complete it.
					Log("Socket", "Buffer Too Small");
					break;
				}
				
			}
				
		}
		
		/// <summary>
		/// Reply layout: command byte, two name bytes, signed result byte, big-endian 16-bit
		/// payload length, then the payload. The parses throw unless command is 0-255, retval is
		/// -128 to 127 and the payload is at most 32767 bytes, and missile must encode to at least
		/// two UTF-8 bytes.
		/// </summary>
		protected void Send(Socket handler, int command, int retval, String missile, byte[] buffer)
		{
			byte[] sBuffer = new byte[6+buffer.Length];
			
			sBuffer[0] = Byte.Parse(command.ToString());
			
			Array.Copy(System.Text.Encoding.UTF8.GetBytes(missile), 0, sBuffer, 1, 2);
			
			sbyte val = SByte.Parse(retval.ToString());
			
			sBuffer[3] = (byte) val;
			
			byte[] lengthBuffer = BitConverter.GetBytes(Int16.Parse(buffer.Length.ToString()));
			
			if(BitConverter.IsLittleEndian)
				Array.Reverse(lengthBuffer);
			
			Array.Copy(lengthBuffer, 0, sBuffer, 4, 2);
			
			Array.Copy(buffer, 0, sBuffer, 6, buffer.Length);
			
			handler.Send(sBuffer, 0, sBuffer.Length, 0);
		}
		
		protected void Log(String missile, String message)
		{
			// Locks the same builder that SimLogWindow locks, so an append and a read never
			// overlap.
			lock(log) {
				// Once the text passes 100000 characters, it is wiped rather than trimmed.
				if (log.Length > 100000) // Max
					log.Clear();
				
				log.Append(name).Append(" - ").Append(missile).Append(" : ").Append(message).AppendLine();
			}
		}
	}
}
