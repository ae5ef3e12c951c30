using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("InstallationService.Tests")]
