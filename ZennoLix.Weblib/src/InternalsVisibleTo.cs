using System.Runtime.CompilerServices;

// The tests reach the adapters and managers' internal parts.
[assembly: InternalsVisibleTo("weblib.Tests")]
