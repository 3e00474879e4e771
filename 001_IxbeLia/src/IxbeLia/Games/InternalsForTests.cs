// The client's tests reach its internal classes (the games' boards, the casino's own test commands).
// The project's InternalsVisibleTo item is not turned into this attribute, as the tree builds with
// GenerateAssemblyInfo off.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("IxbeLia.Tests")]
