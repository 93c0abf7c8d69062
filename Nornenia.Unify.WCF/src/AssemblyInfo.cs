// The search enum mapping (FtSearchEnumExtensions) is internal; its tests are in tests/UnifySearch.Tests.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("UnifySearch.Tests")]
