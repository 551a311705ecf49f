/*
 * Buffers log4net logging events for display. Append filters events by logger name, counts those
 * at Error level or higher, keeps the recent ones in a bounded concurrent queue, and raises
 * Logging. The Logging accessors and Append share one delegate field, which is swapped atomically
 * so subscribers can attach or detach on any thread.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using log4net.Appender;
using log4net.Core;

namespace TaltaZa.WPF.Log
{
	public class LogContainer : ILogDispatcher
	{
		#region Public Events

		public event EventHandler<LoggingEvent> Logging
		{
			add
			{
				// The combined delegate is published only if no other thread changed the field in
				// the meantime; otherwise the loop retries from the value CompareExchange
				// returned.
				System.EventHandler<log4net.Core.LoggingEvent> handler = this.logging;
				System.EventHandler<log4net.Core.LoggingEvent> comparand;
				do
				{
					comparand = handler;
					System.EventHandler<log4net.Core.LoggingEvent> newValue = (System.EventHandler<log4net.Core.LoggingEvent>)System.Delegate.Combine(comparand, value);
					handler = Interlocked.CompareExchange(ref this.logging, newValue, comparand);
				}
				while (handler != comparand);
			}
			remove
			{
				System.EventHandler<log4net.Core.LoggingEvent> handler = this.logging;
				System.EventHandler<log4net.Core.LoggingEvent> comparand;
				do
				{
					comparand = handler;
					System.EventHandler<log4net.Core.LoggingEvent> newValue = (System.EventHandler<log4net.Core.LoggingEvent>)System.Delegate.Remove(comparand, value);
					handler = Interlocked.CompareExchange(ref this.logging, newValue, comparand);
				}
				while (handler != comparand);
			}
		}

		#endregion

		#region Public Properties

		public ConcurrentQueue<LoggingEvent> LastLogs
		{
			get
			{
				return this.lastLogs;
			}
		}

		public int ErrorsCount
		{
			get
			{
				return this.errorsCount;
			}
			private set
			{
				this.errorsCount = value;
			}
		}

		public string TargetLoggerName
		{
			get
			{
				return this.targetLoggerName;
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// A null name turns off filtering, so every appended event is kept.
		/// </summary>
		public LogContainer(string targetLoggerName = null)
		{
			this.targetLoggerName = targetLoggerName;
		}

		#endregion

		#region Public Methods

		public virtual void Append(LoggingEvent loggingEvent)
		{
			try
			{
				if (TargetLoggerName == null || loggingEvent.LoggerName == TargetLoggerName)
				{
					if (loggingEvent.Level >= Level.Error)
						this.ErrorsCount++;
					// Trimming runs before the enqueue, so the queue tops out at 201: with 201
					// queued, one is dropped to reach 200, and the new event makes 201 again.
					while (LastLogs.Count > 200)
						LastLogs.TryDequeue(out _);
					LastLogs.Enqueue(loggingEvent);
					// An exception thrown by a handler is swallowed by the catch below, after the
					// event has already been queued and counted.
					this.logging?.Invoke(this, loggingEvent);
				}
			}
			catch
			{
				// ignored
			}
		}

		#endregion

		#region Private Fields

		private EventHandler<LoggingEvent> logging;

		private readonly ConcurrentQueue<LoggingEvent> lastLogs = new ConcurrentQueue<LoggingEvent>();
		private int errorsCount;
		private readonly string targetLoggerName;

		#endregion
	}
}
