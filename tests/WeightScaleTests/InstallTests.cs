/*
 * Checks, by reflection over the service's assembly, that exactly one installer type is marked
 * RunInstaller(true) and that it registers the service as WeightScaleService, set to start
 * automatically and to run as LocalSystem.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Xunit;
using ScaleService = WeightScaleService.WeightScaleService;

namespace WeightScaleTests
{
    public class InstallTests
    {
        [Fact]
        public void ServiceAssemblyHoldsTheInstallerThatInstallutilRuns() {
            // installutil runs each public Installer marked RunInstaller(true) in the given assembly.
            var installer = (Installer)typeof(ScaleService).Assembly.GetTypes()
                .Single(t => typeof(Installer).IsAssignableFrom(t) && t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .GetConstructor(new System.Type[0]).Invoke(null);

            // Single fails the test when the installer holds no ServiceInstaller or more than one,
            // and the same holds for the ServiceProcessInstaller below.
            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("WeightScaleService", service.ServiceName);
            Assert.Equal(ServiceStartMode.Automatic, service.StartType);
            Assert.Equal(ServiceAccount.LocalSystem, installer.Installers.OfType<ServiceProcessInstaller>().Single().Account);
        }
    }
}
