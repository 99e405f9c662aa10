/*
 * Starts the server: registers a TCP remoting channel listening only on the loopback address, on
 * the port from the first argument or 8086, and publishes one LicenceWatch instance under the name
 * "LicenceWatch".
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
namespace LicenceWatchServer
{
	public class MainClass
	{
		// remoting port when none is given on the command line
		const int DefaultPort = 8086;

		[STAThread]
		static void Main(string[] args)
		{
			Hashtable props = new Hashtable();
			props["port"]   = args.Length>0 ? int.Parse(args[0]) : DefaultPort;
			props["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(props,null,null),false);
			RemotingServices.Marshal(new LicenceWatch(),"LicenceWatch");
		}
	}
}
