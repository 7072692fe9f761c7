/*
 * Process entry point: one `WeightScaleService` is handed to `ServiceBase.Run`, which runs it
 * under the service control manager.
 */
using System.ServiceProcess;

namespace WeightScaleService {
 internal static class Starter
 {
     static void Main()
     {
            ServiceBase[] ServicesToRun;
            ServicesToRun = new ServiceBase[]
            {
                new WeightScaleService()
            };
            ServiceBase.Run(ServicesToRun);
     }
 }
}
