/*
 * Threat record. Each constructor sets the identifier, a pending state, a countdown and a position
 * and velocity, either random or given. The first letter of the identifier picks thrust limits and
 * friction: X, Y or Z, with any other letter leaving both at zero. For each threat not yet
 * destroyed, TrackingSystem sets Applied_Thrust and then calls updatePosition and updateVelocity
 * every tick. getScenarioText writes the record as a JSON object.
 */
using System;
using System.Globalization;

namespace MDSharp
{	
	public class ThreatData : MissileData
	{
		/// <summary>
		/// Shared counter for generated names. Every constructor advances it, including those that
		/// take a ready-made id, so after "X0" a call with id "Q5" followed by ('X') gives "X2".
		/// </summary>
		private static int index = 0;
		
		/// <summary>
		/// Ticks to wait: rand.Next() % 60 is 0 to 59, so the value is 3 to 62. TrackingSystem
		/// decrements it after the threat is destroyed and removes the threat once it drops below
		/// zero.
		/// </summary>
		public int countdown;
		
		// Accessable Components
		
		private triplet applied_thrust;
		
		// Control State
		private threat_state state;
		
		// Constructors
		public ThreatData (char type) {
			
			// The name is the type letter plus the counter, so 'X' with index 4 gives "X4". Below,
			// random x spans -1700 to 2300, y spans -2000 to 2000, z spans 0 to 3000, and each
			// velocity axis spans 0 to 20.
			this.identifier = type.ToString() + index.ToString();
			index++;
			
			// Control State
			this.state = threat_state.Pending;
			
			// Wait
			countdown = 3 + (rand.Next() % 60);
			
			// Set Position
			Position = new triplet (
				300 + 4000*(rand.NextDouble()-0.5), // x
				4000*(rand.NextDouble()-0.5), // y
				3000*(rand.NextDouble())); //z
			
			// Set Velocity
			Velocity = new triplet (
				20*(rand.NextDouble()),
				20*(rand.NextDouble()),
				20*(rand.NextDouble()));
			
			// Letters other than X, Y and Z fall to default and keep max_thrust and friction at
			// zero, so the threat never accelerates and never slows.
			switch (type)
			{
					case 'X': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,4.0);
						
						// Friction
						this.friction = new triplet(.04,.04,.04);
						
						break;
						
					case 'Y': 
						
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.06,.07,.04);
					
						break;
						
					case 'Z': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.04,.03,.04);

						break;
						
					default :
						
						break;
			}
		}
		
		// Constructors
		public ThreatData (char type, double x, double y, double z) {
			
			this.identifier = type.ToString() + index.ToString();
			index++;
			
			// Control State
			this.state = threat_state.Pending;
			
			// Wait
			countdown = 3 + (rand.Next() % 60);
			
			// Set Position
			Position = new triplet (x,y,z);
			
			// Set Velocity
			Velocity = new triplet (
				20*(rand.NextDouble()),
				20*(rand.NextDouble()),
				20*(rand.NextDouble()));
			
			switch (type)
			{
					case 'X': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,4.0);
						
						// Friction
						this.friction = new triplet(.04,.04,.04);
						
						break;
						
					case 'Y': 
						
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.06,.07,.04);
					
						break;
						
					case 'Z': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.04,.03,.04);

						break;
						
					default :
						
						break;
			}
		}
		
		public ThreatData (String id, double x, double y, double z) {
			
			this.identifier = id;
			index++;
			
			// Control State
			this.state = threat_state.Pending;
			
			// Wait
			countdown = 3 + (rand.Next() % 60);
			
			// Set Position
			Position = new triplet (x,y,z);
			
			// Set Velocity
			Velocity = new triplet (
				20*(rand.NextDouble()),
				20*(rand.NextDouble()),
				20*(rand.NextDouble()));
			
			// id must be non-empty, since its first character alone picks the type.
			switch (id[0])
			{
					case 'X': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,4.0);
						
						// Friction
						this.friction = new triplet(.04,.04,.04);
						
						break;
						
					case 'Y': 
						
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.06,.07,.04);
					
						break;
						
					case 'Z': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.04,.03,.04);

						break;
						
					default :
						
						break;
			}
		}
		
		public ThreatData (char type, double x, double y, double z, double xVel, double yVel, double zVel) {
			
			this.identifier = type.ToString() + index.ToString();
			index++;
			
			// Control State
			this.state = threat_state.Pending;
			
			// Wait
			countdown = 3 + (rand.Next() % 60);
			
			// Set Position
			Position = new triplet (x,y,z);
			
			// Set Velocity
			Velocity = new triplet (xVel, yVel, zVel);
			
			switch (identifier[0])
			{
					case 'X': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,4.0);
						
						// Friction
						this.friction = new triplet(.04,.04,.04);
						
						break;
						
					case 'Y': 
						
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.06,.07,.04);
					
						break;
						
					case 'Z': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.04,.03,.04);

						break;
						
					default :
						
						break;
			}
		}
		
		public ThreatData (String id, double x, double y, double z, double xVel, double yVel, double zVel) {
			
			this.identifier = id;
			index++;
			
			// Control State
			this.state = threat_state.Pending;
			
			// Wait
			countdown = 3 + (rand.Next() % 60);
			
			// Set Position
			Position = new triplet (x,y,z);
			
			// Set Velocity
			Velocity = new triplet (xVel, yVel, zVel);
			
			switch (identifier[0])
			{
					case 'X': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,4.0);
						
						// Friction
						this.friction = new triplet(.04,.04,.04);
						
						break;
						
					case 'Y': 
						
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.06,.07,.04);
					
						break;
						
					case 'Z': 
					
						// Max Thrust
						this.max_thrust = new triplet(4.0,4.0,6.0);
						
						// Friction
						this.friction = new triplet(.04,.03,.04);

						break;
						
					default :
						
						break;
			}
		}
		
		/// <summary>
		/// Builds JSON text by hand; the numbers use the invariant culture.
		/// </summary>
		public String[] getScenarioText() {
			// Lines of one JSON object with no trailing comma, for the caller to join into a list.
			// identifier is inserted verbatim between quotes. The invariant culture keeps '.' as
			// the decimal point whatever the system locale.
			String[] retval = {
				
				"\t\t\t{ ",
				"\t\t\t\t\"ID\": \"" + identifier + "\",",
				"\t\t\t\t\"Position\": {",
				
				"\t\t\t\t\t\"x\": " + Position.x.ToString(CultureInfo.InvariantCulture) + ",",
				"\t\t\t\t\t\"y\": " + Position.y.ToString(CultureInfo.InvariantCulture) + ",",
				"\t\t\t\t\t\"z\": " + Position.z.ToString(CultureInfo.InvariantCulture),
				
				"\t\t\t\t},",
				"\t\t\t\t\"Velocity\": {",
				
				"\t\t\t\t\t\"x\": " + Velocity.x.ToString(CultureInfo.InvariantCulture) + ",",
				"\t\t\t\t\t\"y\": " + Velocity.y.ToString(CultureInfo.InvariantCulture) + ",",
				"\t\t\t\t\t\"z\": " + Velocity.z.ToString(CultureInfo.InvariantCulture),

				"\t\t\t\t}",
				"\t\t\t}"
			};
			
			return retval;
		}

		/// <summary>
		/// Only true has an effect, so there is no way back through this property. It raises
		/// "State", not "Destroyed".
		/// </summary>
		public Boolean Destroyed {
			get {
				return (this.state == threat_state.Destroyed);
			}
			
			set {
				if (value == true) {
					this.state = threat_state.Destroyed;
					
					NotifyPropertyChanged("State");
				}
			}
		}
		
		/// <summary>
		/// Per-axis Applied_Thrust times max_thrust: (1,-0.5,0) on a Y threat with (4,4,6) gives
		/// (4,-2,0).
		/// </summary>
		public override triplet Acceleration {
			get {
				return Applied_Thrust * max_thrust;
			}
		}

		public triplet Applied_Thrust {
			get {
				lock(dataLock) {
					return applied_thrust;
				}
			}
			
			set {
				
				lock(dataLock) {

					// Unlike the base setters, this raises the event while still holding dataLock.
					applied_thrust = value;
					
					// Check for activation
					NotifyPropertyChanged("Acceleration");
				}
			}
		}
		
		// Motion Control
		public void updatePosition() {
			
			// One-tick step p += v + a/2: p (0,0,0), v (10,0,0) and a (4,0,0) give (12,0,0).
			this.Position += this.Velocity + 0.5 * this.Acceleration;
			
		}
		
		public void updateVelocity() {
			
			this.Velocity += this.Acceleration;
			// Friction removes a per-axis fraction of the updated velocity: v 10, a 0 and friction
			// .04 give 9.6. Callers run updatePosition first, so position uses the velocity from
			// before this change.
			this.Velocity -= (this.Velocity * this.Friction); // Friction
			
		}
	}
}
