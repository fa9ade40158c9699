using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Broadcast.Tests")]
