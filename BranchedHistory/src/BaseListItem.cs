/*
 * Abstract base letting changeset and label entries share one dated list.
 */
namespace BranchedHistory
{
	using System;

	public abstract class BaseListItem
	{      
		public abstract DateTime Date { get; }
	}
}
