using System.Runtime.CompilerServices;

// The tests drive ManagerService.Configure and the internal adapters directly.
[assembly: InternalsVisibleTo("SignExpress.Tests")]
