[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Grid.Tests")]
