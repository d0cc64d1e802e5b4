// Stand-in for Visual Studio's EnvDTE automation model: the add-in and its commands, and the tool
// window that the host shows in a Form. Only what the add-in and the example host use is here.
using System;
using System.Windows.Forms;

namespace EnvDTE
{
	public enum vsCommandStatusTextWanted
	{
		vsCommandStatusTextWantedNone = 0
	}

	[Flags]
	public enum vsCommandStatus
	{
		vsCommandStatusSupported = 1,
		vsCommandStatusEnabled = 2
	}

	public enum vsCommandExecOption
	{
		vsCommandExecOptionDoDefault = 0
	}

	public interface IDTCommandTarget
	{
		void QueryStatus(string commandName, vsCommandStatusTextWanted neededText, ref vsCommandStatus status, ref object commandText);
		void Exec(string commandName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled);
	}

	/// <summary>A loaded add-in: its ProgID names its commands, and Object is the add-in's instance.</summary>
	public class AddIn
	{
		private string m_progID;
		private object m_object;

		public AddIn(string progID, object addInObject)
		{
			m_progID = progID;
			m_object = addInObject;
		}

		public string ProgID
		{
			get{ return m_progID; }
		}

		public object Object
		{
			get{ return m_object; }
		}
	}

	/// <summary>A command, answered by the add-in that registered it.</summary>
	public class Command
	{
		private AddIn m_addIn;

		internal Command(AddIn addIn)
		{
			m_addIn = addIn;
		}

		internal AddIn AddIn
		{
			get{ return m_addIn; }
		}
	}

	/// <summary>A tool window, shown here as a Form of its own.</summary>
	public class Window
	{
		private Form m_form;

		internal Window(Form form)
		{
			m_form = form;
		}

		public string Caption
		{
			get{ return m_form.Text; }
			set{ m_form.Text = value; }
		}

		public bool Visible
		{
			get{ return m_form.Visible; }
			set{ m_form.Visible = value; }
		}

		// The tab picture only decorates the tab of a docked window, which a Form has not.
		public void SetTabPicture(object picture)
		{
		}
	}
}
