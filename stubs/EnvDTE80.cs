// Stand-in for Visual Studio's EnvDTE80 automation model: the application object, its commands and
// its tool windows. Only what the add-in and the example host use is here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using EnvDTE;

namespace EnvDTE80
{
	public enum vsCommandStyle
	{
		vsCommandStylePictAndText = 3
	}

	public enum vsCommandControlType
	{
		vsCommandControlTypeButton = 2
	}

	/// <summary>The application: its services by name, its commands and its tool windows.</summary>
	public class DTE2
	{
		private Dictionary<string, object> m_objects = new Dictionary<string, object>();
		private Commands2 m_commands = new Commands2();
		private Windows2 m_windows = new Windows2();

		public Commands2 Commands
		{
			get{ return m_commands; }
		}

		public Windows2 Windows
		{
			get{ return m_windows; }
		}

		// Registers a service, as a package of the host would.
		public void SetObject(string name, object value)
		{
			m_objects[name] = value;
		}

		public object GetObject(string name)
		{
			return m_objects[name];
		}

		/// <summary>
		/// Runs a command as the user would choose it: the add-in that registered it is asked for its
		/// state, and the command is executed only when it is enabled. File.OpenFile prints its path.
		/// </summary>
		public void ExecuteCommand(string commandName, string commandArgs)
		{
			if (commandName == "File.OpenFile")
			{
				Console.WriteLine("File.OpenFile " + commandArgs);
				return;
			}

			IDTCommandTarget target = (IDTCommandTarget)m_commands.Item(commandName).AddIn.Object;
			vsCommandStatus status = 0;
			object commandText = null;
			target.QueryStatus(commandName, vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref commandText);
			if ((status & vsCommandStatus.vsCommandStatusEnabled) != 0)
			{
				object varIn = commandArgs;
				object varOut = null;
				bool handled = false;
				target.Exec(commandName, vsCommandExecOption.vsCommandExecOptionDoDefault, ref varIn, ref varOut, ref handled);
			}
		}
	}

	public class Commands2
	{
		private Dictionary<string, Command> m_commands = new Dictionary<string, Command>();

		internal Commands2()
		{
		}

		internal Command Item(string name)
		{
			Command command;
			if (!m_commands.TryGetValue(name, out command))
			{
				throw new ArgumentException("Command \"" + name + "\" is not available.");
			}
			return command;
		}

		/// <summary>Registers the command &lt;ProgID&gt;.&lt;name&gt; of the add-in; a name can be registered once.</summary>
		public Command AddNamedCommand2(AddIn addInInstance, string name, string buttonText, string tooltip, bool msoButton, object bitmap, ref object[] contextUIGUIDs, int vsCommandStatusValue, int commandStyleFlags, vsCommandControlType controlType)
		{
			string fullName = addInInstance.ProgID + "." + name;
			if (m_commands.ContainsKey(fullName))
			{
				throw new ArgumentException("Command \"" + fullName + "\" already exists.");
			}
			Command command = new Command(addInInstance);
			m_commands.Add(fullName, command);
			return command;
		}
	}

	public class Windows2
	{
		internal Windows2()
		{
		}

		/// <summary>
		/// Creates the control named by className from the assembly at assemblyPath, and hosts it in a
		/// Form. The control comes back through controlObject.
		/// </summary>
		public Window CreateToolWindow2(AddIn addInInstance, string assemblyPath, string className, string caption, string guidPosition, ref object controlObject)
		{
			Control control = (Control)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
			control.Dock = DockStyle.Fill;
			Form form = new Form();
			form.Text = caption;
			form.Width = control.Width;
			form.Height = control.Height;
			form.Controls.Add(control);
			controlObject = control;
			return new Window(form);
		}
	}
}
