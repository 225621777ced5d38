using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Evergine.Project.Cli.UnitTests")]
