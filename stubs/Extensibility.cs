// Stand-in for Visual Studio's Extensibility assembly: the interface that a host calls on an
// add-in, and the modes it passes. Only what the add-in and the example host use is here.
using System;

namespace Extensibility
{
	public enum ext_ConnectMode
	{
		ext_cm_UISetup = 5
	}

	public enum ext_DisconnectMode
	{
		ext_dm_HostShutdown = 0
	}

	public interface IDTExtensibility2
	{
		void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
		void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom);
		void OnAddInsUpdate(ref Array custom);
		void OnStartupComplete(ref Array custom);
		void OnBeginShutdown(ref Array custom);
	}
}
