namespace ZalmeTor.CoreServerHosts
{
    using System.ComponentModel;
    using System.ServiceProcess;
    using System.Configuration.Install;
    using System.Linq;

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public static readonly string svcName = "IxreNix RealTime Server";
        public static readonly string svcDesc = "IxreNix RealTime Server";
        public static readonly string svcFileName = "IxreNix.CoreServerHosts.exe";
        private ServiceProcessInstaller process;
        private ServiceInstaller service;

        public ProjectInstaller()
        {
            process = new ServiceProcessInstaller();
            process.Account = ServiceAccount.LocalSystem;
            service = new ServiceInstaller();
            service.StartType = ServiceStartMode.Automatic;
            service.ServiceName = svcName;
            service.DisplayName = svcName;
            service.Description = svcDesc;
            this.Installers.Add(process);
            this.Installers.Add(service);
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
            bool wasRunning = false;
            try
            {
                var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == svcName);
                if (controller != null)
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        wasRunning = true;
                        controller.Stop();
                        controller.WaitForStatus(ServiceControllerStatus.Stopped);
                    }

                    ServiceInstaller ssi = new ServiceInstaller();
                    System.Configuration.Install.InstallContext installContext = new System.Configuration.Install.InstallContext();
                    ssi.Context = installContext;
                    ssi.ServiceName = svcName;
                    ssi.Uninstall(null);
                }
            }
            catch
            {

            }

            base.Install(stateSaver);

            try
            {
                if (wasRunning)
                {
                    var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == svcName);
                    if (controller != null && controller.Status == ServiceControllerStatus.Stopped)
                    {
                        controller.Start();
                    }
                }
            }
            catch
            {

            }
        }

        public override void Uninstall(System.Collections.IDictionary stateSaver)
        {
            //don't stop the service, let it die naturally
            try
            {
                var controller = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == svcName);
                //service is already uninstalled
                if (controller == null)
                {
                    return;
                }
            }
            catch
            {

            }
            base.Uninstall(stateSaver);
        }

        #region Component Designer generated code
        private IContainer components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
