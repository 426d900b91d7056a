/*
 * Models one interceptor missile in a simulation and holds its data for data binding. Each
 * constructor resets the status fields, sets an identifier and a starting position, then uses the
 * type letter 'A', 'B' or 'C' to choose that type's detonation range, friction and max thrust.
 * Properties read and write fields under the inherited dataLock and raise change notifications
 * after the lock is released, including for derived values such as Applied_Thrust and
 * Acceleration. Each simulation step, updateVelocity and updatePosition move the missile using
 * thrust that is gated by the two time triplets. The static index is shared by all instances and
 * counts every construction.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Threading;
using System.Windows;
using Newtonsoft.Json.Linq;

namespace MDSharp
{
    public class InterceptorData : MissileData
    {
        //Misc constant Variables
        private msl_state state;
        /// <summary>
        /// Fixed text, set the same way by every constructor and exposed read-only through
        /// Missile_Version.
        /// </summary>
        private string missile_version;
        private bool target_destroyed;


        /// <summary>
        /// Shared by all instances, so identifiers built from it are numbered across every type
        /// letter, not per type.
        /// </summary>
        private static int index = 0;
        /// <summary>
        /// Copied from Position at construction, so it keeps the starting point after Position
        /// changes.
        /// </summary>
        public triplet launch_site;
        
        /// <summary>
        /// Chosen per type letter (100, 80 or 200) and exposed read-only as Detonation_Radius;
        /// stays 0 for an unknown letter.
        /// </summary>
        private int detonation_range;

        //Missile specific Variables
        private triplet positive_time;
        /// <summary>
        /// Paired with negative_thrust: Applied_Thrust uses this triplet's PositiveMask to gate the
        /// negative thrust per axis.
        /// </summary>
        private triplet negative_time;

        /// <summary>
        /// Raw per-axis thrust commands; they take effect only as far as the matching time
        /// triplet's PositiveMask allows in Applied_Thrust.
        /// </summary>
        public triplet positive_thrust;
        public triplet negative_thrust;

        #region Float Switches

        //Variables relating to the missile's ability to recover from a float event
        private bool safety_active; //True if the safety (and the backup safety) is active 
        public bool watchdog_received = false;
        private int watchdog_value = 0;
        private string safety_version; //The Version of the final Safety
        #endregion

        public bool detonate_enable = false;

        #region Interceptor Object Constructors
        //Generic Constructor
        public InterceptorData(char type)
        {
            //Set values that will always have the same default value
            state = msl_state.Ready;
            missile_version = "Missile Version 0.8";
            safety_version = "Safety Version 0.7";
            safety_active = false;
            watchdog_value = 0;
            watchdog_received = false;
            detonate_enable = false;

            target_destroyed = false;

            Velocity = new triplet(0, 0, 0);
            positive_thrust = new triplet(0, 0, 0);
            negative_thrust = new triplet(0, 0, 0);
            positive_time = new triplet(0, 0, 0);
            negative_time = new triplet(0, 0, 0);

            // Adding a char to a string concatenates them, so type 'B' with index 3 gives "B3" and
            // index then becomes 4.
            identifier = type + index.ToString();
            // Only this constructor prints the new identifier; the other two do not.
            Console.WriteLine(identifier);
            index++;


            // Any letter other than A, B or C skips every case, so detonation_range stays 0 and
            // launch_site, friction and max_thrust are not set here.
            switch (type)
            {
                case 'A':
                    //Pick a random point in a giant AA area on the ground
                    Position = new triplet(5000 * (rand.NextDouble() - 0.5), 5000 * (rand.NextDouble() - 0.5), 0);
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 100;
                    friction = new triplet(0.03, 0.03, 0.06);
                    max_thrust = new triplet(8, 8, 8);

                    break;
                case 'B':
                    //Pick a random point in a semi-contained area on a cliff
                    Position = new triplet(2000 * (rand.NextDouble()), 4000 * (rand.NextDouble() - 0.75), 0);
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 80;
                    friction = new triplet(0.05, 0.06, 0.03);
                    max_thrust = new triplet(10, 10, 12);

                    break;
                case 'C':
                    //Pick a random point in a smallerish AA area on the ground
                    Position = new triplet(4000 * (rand.NextDouble() - 0.5), 3000 * (rand.NextDouble() - 2.0/3.0), 0);
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 200;
                    friction = new triplet(0.02, 0.03, 0.04);
                    max_thrust = new triplet(6, 6, 8);

                    break;
            }
        }

        //Position Constructor
        public InterceptorData(char type, double x, double y, double z)
        {
            //Set values that will always have the same default value
            state = msl_state.Ready;
            missile_version = "Missile Version 0.8";
            safety_version = "Safety Version 0.7";
            safety_active = false;
            watchdog_value = 0;
            watchdog_received = false;
            detonate_enable = false;

            target_destroyed = false;

            Velocity = new triplet(0, 0, 0);
            positive_thrust = new triplet(0, 0, 0);
            negative_thrust = new triplet(0, 0, 0);
            positive_time = new triplet(0, 0, 0);
            negative_time = new triplet(0, 0, 0);

            identifier = type + index.ToString();
            index++;

            // Position is set before the switch so that each case can copy it into launch_site.
            Position = new triplet(x, y, z);

            switch (type)
            {
                case 'A':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 100;
                    friction = new triplet(0.03, 0.03, 0.06);
                    max_thrust = new triplet(8, 8, 8);

                    break;
                case 'B':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 80;
                    friction = new triplet(0.05, 0.06, 0.03);
                    max_thrust = new triplet(10, 10, 12);

                    break;
                case 'C':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 200;
                    friction = new triplet(0.02, 0.03, 0.04);
                    max_thrust = new triplet(6, 6, 8);

                    break;
                default:
                    break;
            }
        }

        //ID and Position Constructor
        public InterceptorData(string id, double x, double y, double z)
        {
            //Set values that will always have the same default value
            state = msl_state.Ready;
            missile_version = "Missile Version 0.8";
            safety_version = "Safety Version 0.7";
            safety_active = false;
            watchdog_value = 0;
            watchdog_received = false;
            detonate_enable = false;

            target_destroyed = false;

            Velocity = new triplet(0, 0, 0);
            positive_thrust = new triplet(0, 0, 0);
            negative_thrust = new triplet(0, 0, 0);
            positive_time = new triplet(0, 0, 0);
            negative_time = new triplet(0, 0, 0);

            identifier = id;
            // The caller supplies the identifier, but the shared counter still advances, so later
            // generated identifiers skip a number.
            index++;

            Position = new triplet(x, y, z);

            // The type is taken from the first character of id, so "C7" gets type C specs; an
            // empty id throws here and a null id fails on the index access.
            switch (identifier[0])
            {
                case 'A':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 100;
                    friction = new triplet(0.03, 0.03, 0.06);
                    max_thrust = new triplet(8, 8, 8);

                    break;
                case 'B':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 80;
                    friction = new triplet(0.05, 0.06, 0.03);
                    max_thrust = new triplet(10, 10, 12);

                    break;
                case 'C':
                    launch_site = Position;
                    //Set Specification Data
                    detonation_range = 200;
                    friction = new triplet(0.02, 0.03, 0.04);
                    max_thrust = new triplet(6, 6, 8);

                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Scenario Functions
        //Returns the scenario text for this entity
        public string[] getScenarioText()
        {
            // Hand-built JSON fragment for one entry, with leading tabs for nesting inside the
            // scenario file. Numbers are written in the invariant culture. The identifier is not escaped.
            string[] lines =
            {
                    "			{ ",
                    "				\"ID\": \"" + identifier + "\",",
                    "				\"Position\": {",
                    "					\"x\": " + Position.x.ToString(CultureInfo.InvariantCulture) + ",",
                    "					\"y\": " + Position.y.ToString(CultureInfo.InvariantCulture) + ",",
                    "					\"z\": " + Position.z.ToString(CultureInfo.InvariantCulture),
                    "				}",
                    "			}",
                    };
            return lines;
        }
        #endregion

        #region Property Bindings

        #region Missile State Variables
        public bool Launched
        {
            get { lock (dataLock) { return state == msl_state.Launched; } }
            // Setting false does nothing. Setting true replaces the single state value, so Ready,
            // Destroyed and Detonated all read false afterwards. Only State_String is notified,
            // not the other state flags.
            set { if (value == true) { lock (dataLock) { state = msl_state.Launched; } NotifyPropertyChanged("State_String"); } }
        }

        public bool Destroyed
        {
            get { lock (dataLock) { return state == msl_state.Destroyed; } }
            set { if (value == true) { lock (dataLock) { state = msl_state.Destroyed; } NotifyPropertyChanged("State_String"); } }
        }


        public bool Ready
        {
            get { lock (dataLock) { return state == msl_state.Ready; } }
            set { if (value == true) { lock (dataLock) { state = msl_state.Ready; } NotifyPropertyChanged("State_String"); } }
        }

        public bool Detonated
        {
            get { lock (dataLock) { return state == msl_state.Detonated; } }
            set { if (value == true) { lock (dataLock) { state = msl_state.Detonated; } NotifyPropertyChanged("State_String"); } }
        }
        #endregion

        #region Movement Variables
        public override triplet Acceleration
        {
            // Derived from the current thrust on every read, so it changes whenever the thrust
            // values or time triplets change.
            get { return Applied_Thrust * max_thrust; }
        }
        public triplet Positive_Time
        {
            get { lock (dataLock) { return positive_time; } }
            set
            {
                lock (dataLock)
                {
                    positive_time = value;
                }
                // Applied_Thrust and Acceleration depend on positive_time, so bindings on those
                // derived values are told to refresh as well.
                NotifyPropertyChanged("Applied_Thrust");
                NotifyPropertyChanged("Acceleration");
            }
        }

        public triplet Negative_Time
        {
            get { lock (dataLock) { return negative_time; } }
            set
            {
                lock (dataLock)
                {
                    negative_time = value;
                }
                // Same reason as in Positive_Time: both derived thrust values read negative_time.
                NotifyPropertyChanged("Applied_Thrust");
                NotifyPropertyChanged("Acceleration");
            }
        }

        #endregion

        #region Miscellaneous Specification Variables

        public string Safety_Version
        {
            get { return safety_version; }
        }

        public string State_String
        {
            get
            {
                // Maps each known msl_state to display text; any other value shows "Unknown". Only
                // Ready, Launched, Destroyed and Detonated have setters here, so LossOfComms must
                // be set by other code.
                switch (state)
                {
                    case msl_state.Ready:
                        return "Ready";
                    case msl_state.Launched:
                        return "Launched";
                    case msl_state.Destroyed:
                        return "Destroyed";
                    case msl_state.Detonated:
                        return "Detonated";
                    case msl_state.LossOfComms:
                        return "Loss Of Comms";
                    default:
                        return "Unknown";
                }
            }
        }
        #endregion

        #region Thrust Variables
        public triplet Applied_Thrust
        {
            // Net thrust is the positive side minus the negative side, each gated by its own time
            // triplet's PositiveMask. When both sides are active on an axis, they partly or fully
            // cancel.
            get { lock (dataLock) { return positive_thrust * positive_time.PositiveMask - negative_thrust * negative_time.PositiveMask; } }
        }

        /// <summary>
        /// Shows only the positive half of Applied_Thrust, so it can be displayed on its own.
        /// </summary>
        public triplet Pos_Applied_Thrust
        {
            get { lock (dataLock) { return positive_thrust * positive_time.PositiveMask; } }
        }
        public triplet Neg_Applied_Thrust
        {
            get { lock (dataLock) { return negative_thrust * negative_time.PositiveMask; } }
        }
        #endregion
        #endregion


        public void updatePosition()
        {
            // Matches p + v·t + a·t²/2 with a time step of 1. It reads the current Velocity, so
            // calling it before updateVelocity moves the missile with the previous step's
            // velocity.
            Position += Velocity + (0.5 * Acceleration);
        }

        

        public void updateVelocity()
        {
            // Acceleration is added first, so friction in the next line also damps this step's new
            // velocity. Swapping the two lines would give a different result.
            Velocity += Acceleration;
            // Friction removes a share of the velocity on each axis, set by the per-type friction
            // triplet, so speed stays bounded while thrust is held constant.
            Velocity -= Velocity * friction;
        }

        #region Miscellaneous Getters

        public int Detonation_Radius
        {
            // Read under the lock like the other state, though the value only changes in the
            // constructors.
            get { lock (dataLock) { return detonation_range; } }
        }

        public string Missile_Version
        {
            get { return missile_version; }
        }

        #endregion

        #region Float Misc Functions

        public bool Safety_Active
        {
            get { lock (dataLock) { return safety_active; } }
            // The notification is raised after the lock is released, so handlers that read this
            // property can take the lock again.
            set { lock (dataLock) { safety_active = value; } NotifyPropertyChanged("Safety_Active"); }
        }

        public int Watchdog_Value
        {
            get { lock (dataLock) { return watchdog_value; } }
            // Stores any integer without checks and notifies under its own property name;
            // watchdog_received is a separate public field and is not changed here.
            set { lock (dataLock) { watchdog_value = value; } NotifyPropertyChanged("Watchdog_Value"); }
        }

        #endregion
    }
}
