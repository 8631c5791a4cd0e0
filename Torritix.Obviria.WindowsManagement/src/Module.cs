using Torritix.Obviria.ServiceShell.Core;

// The service's Windows management module: what Windows (WMI) tells of the machine, and its restart.
[assembly: Module("WindowsManagement.Principal", "3b7e2f90-6d41-4c8a-a5e2-0f9c1d7b4e63", ModuleType.Service)]
