/*
 * Makes several refreshables act as one: Refresh calls each inner item in turn, and a handler
 * added to or removed from Refreshed is attached to or detached from every inner item.
 */
using System;
using System.Collections.Generic;

namespace JalviBex.UI.AppFileControl
{
	internal class AggregatedRefreshable : IRefreshable
	{
		public AggregatedRefreshable()
		{
		}

		public AggregatedRefreshable( IReadOnlyCollection<IRefreshable> refreshables )
		{
			SetRefreshables( refreshables );
		}

		public void SetRefreshables( IReadOnlyCollection<IRefreshable> refreshables )
		{
			_refreshables = refreshables;
		}

		/// <summary>
		/// The cast selects the collection overload, so this call does not resolve back to itself.
		/// </summary>
		public void SetRefreshables( params IRefreshable[] refreshables ) => SetRefreshables( (IReadOnlyCollection<IRefreshable>)refreshables );

		/// <summary>
		/// Handlers go onto whatever collection is set when they subscribe, and a later
		/// SetRefreshables does not move them to the new items.
		/// </summary>
		public event Action Refreshed
		{
			add
			{
				foreach ( var refreshable in _refreshables )
				{
					refreshable.Refreshed += value;
				}
			}
			remove
			{
				foreach ( var refreshable in _refreshables )
				{
					refreshable.Refreshed -= value;
				}
			}
		}

		public void Refresh()
		{
			foreach ( var refreshable in _refreshables )
			{
				refreshable.Refresh();
			}
		}

		/// <summary>
		/// Starts empty, so Refresh and the event accessors do nothing until SetRefreshables is
		/// called.
		/// </summary>
		private IReadOnlyCollection<IRefreshable> _refreshables = Array.Empty<IRefreshable>();
	}
}
