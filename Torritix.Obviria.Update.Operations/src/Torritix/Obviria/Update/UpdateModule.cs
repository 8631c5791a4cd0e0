using System.Runtime.CompilerServices;
using Torritix.Obviria.ServiceShell.Core;

// The update engine is the service's "Update.Principal" module; its service class is Update.
[assembly: Module("Update.Principal", "50773057-dfe8-4d88-9f4d-52501b263cfc", ModuleType.Service)]
[assembly: InternalsVisibleTo("Torritix.Obviria.Update.Operations.Tests")]
