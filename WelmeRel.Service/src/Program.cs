using System.ServiceProcess;

namespace WelmeRel.Service
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
        static void Main()
        {            
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[] 
	        { 
		        new NmeaService() 
	        };
	        // Blocks until all services stop, and only works when the process is started by the
	        // service control manager.
	        ServiceBase.Run(ServicesToRun);
        }
	}
}
