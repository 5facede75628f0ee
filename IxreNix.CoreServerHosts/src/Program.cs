/*
 * Starts the real-time server as a Windows service whose work is done by ServiceHosts.
 */
using System.ServiceProcess;

namespace ZalmeTor.CoreServerHosts
{
	internal static class Program
	{
		private static void Main()
		{
			ServiceBase.Run(new ServiceBase[]
			{
				new ServiceHosts()
			});
		}
	}
}
