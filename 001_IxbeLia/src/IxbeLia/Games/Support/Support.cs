// Tetris.cs opens this namespace; none of the part's classes lives in it.
namespace IxbeLia.Games.Support
{
}
