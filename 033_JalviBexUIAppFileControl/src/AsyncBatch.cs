/*
 * Applies an action to each item of a batch on a thread-pool task. It raises Progress after every
 * item with a failure flag, and raises Completed once at the end with the cancel flag.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NLog;
using JalviBex.UI.AppFileControl.Model;

namespace JalviBex.UI.AppFileControl
{
	class AsyncBatch<T> : IAsyncBatch
	{
		public AsyncBatch( IEnumerable<T> batchItems, Action<T> action )
		{
			// Copies the items, so later changes to the source sequence do not affect the batch.
			_batchItems = new List<T>( batchItems );
			_action = action;
		}

		public int Count => _batchItems.Count;

		public event BatchProgressEventHandler Progress;
		public event BatchCompletedEventHandler Completed;

		public void Cancel()
		{
			// The loop checks the flag before each item, so the item in progress finishes before
			// Wait returns.
			_canceled = true;
			_task?.Wait();
		}

		public void Start()
		{
			// A batch can be started only once, because _task is never cleared.
			if ( _task != null )
			{
				throw new InvalidOperationException( "Batch is already running" );
			}

			_task = Task.Run( () =>
			{
				try
				{
					foreach ( var batchItem in _batchItems )
					{
						if ( _canceled )
						{
							break;
						}

						bool actionFailed;
						try
						{
							_action( batchItem );
							actionFailed = false;
						}
						catch ( Exception ex )
						{
							// A failing item is logged and reported as failed, and the loop moves
							// on to the next item.
							_logger.Error( ex );
							actionFailed = true;
						}
						Progress?.Invoke( actionFailed );
					}
				}
				catch ( Exception ex )
				{
					_logger.Error( ex );
				}
				finally
				{
					// Runs even after an unexpected error, and like Progress it is raised on the
					// worker thread.
					Completed?.Invoke( _canceled );
				}
			} );
		}

		private static NLog.Logger _logger = LogManager.GetCurrentClassLogger();

		private readonly IReadOnlyCollection<T> _batchItems;
		private readonly Action<T> _action;
		private Task _task;
		private volatile bool _canceled;
	}
}
