/*
 * Observable concurrent map from string keys to InterceptorData records, shared by the subsystems.
 */
using System;
using System.Collections.Concurrent;

namespace MDSharp
{
	public class InterceptorCollection : ObservableConcurrentDictionary<String, InterceptorData>
	{
		public InterceptorCollection()
		{
		}
	}
}
