using System.Runtime.CompilerServices;

// The tests reach the internal query classes (InsertQuery, DeleteQuery) the mappers build.
[assembly: InternalsVisibleTo("Persistence.Tests")]
