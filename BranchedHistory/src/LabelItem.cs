/*
 * Wraps a version control label as a list entry dated by the label's last modification time, so
 * labels can share a list with changeset entries.
 */
using System;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace BranchedHistory
{
	/// <summary>
	/// Summary description for LabelItem.
	/// </summary>
	public class LabelItem : BaseListItem
	{
		private VersionControlLabel m_label;
		
		public LabelItem(VersionControlLabel label)
		{
			m_label = label;
		}

		public VersionControlLabel Label
		{
			get{ return m_label;}
			set{ m_label = value; }
		}

		public override DateTime Date
		{
			get{ return Label.LastModifiedDate; }
		}

	}
}
