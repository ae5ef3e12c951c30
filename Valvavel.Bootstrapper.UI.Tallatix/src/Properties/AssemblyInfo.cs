using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("SetupUI.Tests")]
