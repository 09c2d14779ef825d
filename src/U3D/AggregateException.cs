/*
 * An exception that gathers several exceptions into one and accepts more through AddException
 * after it is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace U3D
{
		public class AggregateException : Exception
		{
				List<Exception> m_innerExceptions;
	
				public AggregateException (params Exception[] es) : base ("Target invocation caused an exception, check InnerExceptions")
				{
						m_innerExceptions = new List<Exception> (es);
				}
	
				public ReadOnlyCollection<Exception> InnerExceptions {
						get {
								// Each call wraps the live list rather than a copy, so exceptions
								// added later also appear in wrappers returned earlier.
								return new ReadOnlyCollection<Exception> (m_innerExceptions);
						}
				}
	
				public void AddException (Exception e)
				{
						m_innerExceptions.Add (e);
				}
	
				public override string ToString ()
				{
						// With exactly one inner exception, that exception's own text is returned
						// unchanged.
						if (InnerExceptions.Count == 1)
								return InnerExceptions [0].ToString ();
		
						return string.Format ("[AggregateException: InnerExceptions={0}]", InnerExceptions);
				}
		}
}
