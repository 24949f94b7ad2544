using System.Reflection;

// Version information shown by Help -> About (read back through FileVersionInfo).
[assembly: AssemblyTitle("LANLETRA HDT-7Gen")]
[assembly: AssemblyDescription("LANLETRA HDT-7Gen hardware debug tool")]
[assembly: AssemblyCompany("LANLETRA")]
[assembly: AssemblyProduct("LANLETRA HDT-7Gen")]
[assembly: AssemblyCopyright("LANLETRA")]
[assembly: AssemblyVersion("7.0.0.0")]
[assembly: AssemblyFileVersion("7.0.0.0")]

// log4net reads its settings from HDTApplication.exe.config and follows the level changes that
// Logger.Enable writes into that file.
[assembly: log4net.Config.XmlConfigurator(Watch = true)]
