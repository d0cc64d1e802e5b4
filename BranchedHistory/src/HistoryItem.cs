/*
 * Wraps one change from a changeset as a dated list entry. Connect adds one entry per change, so
 * all entries from the same changeset carry its creation date.
 */
using System;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace BranchedHistory
{
	/// <summary>
	/// Summary description for HistoryItem.
	/// </summary>
	public class HistoryItem : BaseListItem
	{
		private Changeset m_changeset;
		private Change	m_change;

		public HistoryItem(Changeset changeset, Change change)
		{
			m_changeset = changeset;
			m_change = change;
		}

		public Changeset Changeset
		{
			get{ return m_changeset;}
			set{ m_changeset = value; }
		}

		public Change Change
		{
			get{ return m_change;}
			set{ m_change = value; }
		}

		public override DateTime Date
		{
			get{ return Changeset.CreationDate; }
		}
	}
}
