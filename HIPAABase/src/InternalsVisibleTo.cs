using System.Runtime.CompilerServices;

// The tests read the license state that ProgramLicense keeps internal.
[assembly: InternalsVisibleTo("IxreNix.Tests")]
