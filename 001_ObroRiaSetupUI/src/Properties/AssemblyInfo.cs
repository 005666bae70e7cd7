using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

// The Burn host (BootstrapperCore.config names this assembly) creates the class this attribute names.
[assembly: BootstrapperApplication(typeof(ObroRia.Setup.UI.Bootstrapper))]
