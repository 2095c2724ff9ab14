/*
 * Keeps a table of delegates keyed by arbitrary objects, so many events can share one store that
 * only holds keys that have been given handlers. AddHandler and RemoveHandler combine a handler
 * into, or take it out of, the delegate under a key, and Fire invokes that delegate late-bound.
 * Synchronized wraps a set in a private subclass whose members lock the wrapper and forward to the
 * wrapped set.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace KnockSettings
{
	public class EventHandlerSet : IDisposable
	{
		/// <summary>
		/// A missing key reads as null, and both Delegate.Combine and Fire accept null.
		/// </summary>
		private Hashtable events = new Hashtable();

		public virtual Delegate this[object eventKey] 
		{
			get 
			{
				return(Delegate) events[eventKey];
			}
			set
			{
				events[eventKey] = value;
			}
		}

		public virtual void AddHandler(object eventKey, Delegate handler) 
		{
			events[eventKey] = Delegate.Combine((Delegate)events[eventKey], handler);
		}

		public virtual void RemoveHandler(object eventKey, Delegate handler) 
		{
			// Removing the last handler leaves the key in the table, mapped to null.
			events[eventKey] = Delegate.Remove((Delegate)events[eventKey], handler);
		}

		public virtual void Fire(object eventKey, object sender, EventArgs e) 
		{
			try 
			{
				Delegate eventDelegate = (Delegate)events[eventKey];
				
				if(eventDelegate != null) 
				{
					// Arguments are checked at run time, and any exception from a handler or a
					// mismatched signature is caught below and not passed on to the caller.
					eventDelegate.DynamicInvoke(new object[] {sender,e});
				}
			} 
			catch(Exception){}
		}

		public void Dispose() 
		{
			events = null;
		}

		public static EventHandlerSet Synchronized(EventHandlerSet eventHandlerSet) 
		{
			if(eventHandlerSet == null) 
			{
				throw new ArgumentNullException("eventHandlerSet");
			}
			
			return new SynchronizedEventHandlerSet(eventHandlerSet);
		}

		private class SynchronizedEventHandlerSet : EventHandlerSet 
		{
			private EventHandlerSet eventHandlerSet;

			public SynchronizedEventHandlerSet(EventHandlerSet eventHandlerSet) 
			{
				this.eventHandlerSet = eventHandlerSet;

				// Drops the wrapper's own table, because every member it overrides uses the
				// wrapped set instead.
				Dispose();
			}

			public override Delegate this[object eventKey]	 
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				get 
				{
					return eventHandlerSet[eventKey];
				}
				[MethodImpl(MethodImplOptions.Synchronized)]
				set 
				{
					eventHandlerSet[eventKey] = value;
				}
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			public override void AddHandler(object eventKey, Delegate handler) 
			{
				eventHandlerSet.AddHandler(eventKey,handler);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			public override void RemoveHandler(object eventKey, Delegate handler) 
			{
				eventHandlerSet.RemoveHandler(eventKey,handler);
			}

			[MethodImpl(MethodImplOptions.Synchronized)]
			public override void Fire(object eventKey, object sender, EventArgs e) 
			{
				eventHandlerSet.Fire(eventKey,sender,e);
			}
		}
	}
}
