// The test project reaches the internal translator, MAPI and manager members it checks.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("signlib.Tests")]
