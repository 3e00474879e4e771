// Stand-in for ReLogic's IME services: no input method runs here, so there is never a
// composition in progress.
namespace ReLogic.Localization.IME
{
	public interface IImeService
	{
		string CompositionString { get; }
	}

	public class UnsupportedPlatformIme : IImeService
	{
		public string CompositionString => "";
	}

	public class FnaIme : IImeService
	{
		public string CompositionString => "";
	}
}
