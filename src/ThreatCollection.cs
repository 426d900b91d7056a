/*
 * Observable concurrent map from string keys to ThreatData records, shared by the subsystems.
 */
using System;
using System.Collections.Concurrent;

namespace MDSharp
{
	public class ThreatCollection : ObservableConcurrentDictionary<String, ThreatData>
	{
		public ThreatCollection()
		{
		}
		
	}
}
