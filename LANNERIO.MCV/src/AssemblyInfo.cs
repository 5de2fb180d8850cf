using System.Runtime.CompilerServices;

// The version table and its lookups are internal; the tests check them directly.
[assembly: InternalsVisibleTo("MCV.Tests")]
