/*
 * Base record for simulated missiles. It keeps position and velocity behind a per-object lock and
 * raises PropertyChanged after each setter so bound views can refresh. Subclasses fill in the
 * identifier, friction and max thrust.
 */
using System;
using System.ComponentModel;

namespace MDSharp
{
	public class MissileData : INotifyPropertyChanged
	{
		// Data Members
		private triplet position;
		private triplet velocity;
		
		// Accessable Data Members
		protected String identifier;
		protected triplet friction;
		protected triplet max_thrust;
		
		// Values
		protected static Random rand = new Random();
		
		// Sync
		protected Object dataLock;
		
		// Event
		public event PropertyChangedEventHandler PropertyChanged;
		
		protected void NotifyPropertyChanged(String info) {
			// Does nothing when no handler is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
		}
		
		protected MissileData() {
			dataLock = new System.Object();
		}
		
		public override string ToString()
		{
			return this.identifier;
		}
		
		// Accessors
		public string Name {
			
			get {
				
				lock(dataLock) {
					return this.identifier;
				}
			}
			
			set {
				lock(dataLock) {
					identifier = value;
				}
				
				// Raised after the lock is released, so handlers run without holding dataLock.
				NotifyPropertyChanged("Name");
			}
		}
		
		/// <summary>
		/// The base version returns max_thrust unchanged; ThreatData overrides it.
		/// </summary>
		public virtual triplet Acceleration {
			get {
				lock(dataLock) {
					return this.max_thrust;
				}
			}
		}
		
		/// <summary>
		/// triplet is a struct, so the getter returns a copy; changes must go back through the
		/// setter.
		/// </summary>
		public triplet Position {
			get {
				lock(dataLock) {
					return this.position;
				}
			}
			
			set {
				lock(dataLock) {
					position = value;
				}
				
				NotifyPropertyChanged("Position");
			}
		}
		
		public triplet Velocity {
			get {
				lock(dataLock) {
					return this.velocity;
				}
			}
			
			set {
				lock(dataLock) {
					velocity = value;
				}
				
				NotifyPropertyChanged("Velocity");
			}
		}
		
		public triplet Friction {
			get {
				lock(dataLock) {
					return this.friction;
				}
			}
		}
	}
}
