// Stand-in for ReLogic's content sources: where assets come from, and the assets a source was
// told to refuse, with the reasons.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ReLogic.Content
{
	public interface IRejectionReason
	{
		string GetReason();
	}

	public interface IContentValidator
	{
	}

	public class AssetLoadException : System.Exception
	{
		public AssetLoadException(string message) : base(message) { }
		public static AssetLoadException FromMissingAsset(string assetName) => new AssetLoadException("Asset could not be found: \"" + assetName + "\"");
	}

	public class RejectedAssetCollection
	{
		private readonly Dictionary<string, IRejectionReason> rejected = new Dictionary<string, IRejectionReason>();

		public void Reject(string assetName, IRejectionReason reason) { lock (rejected) rejected[assetName] = reason; }
		public bool IsRejected(string assetName) { lock (rejected) return rejected.ContainsKey(assetName); }
		public void Clear() { lock (rejected) rejected.Clear(); }

		/// <summary>Adds each rejection's reason to the list; false when nothing was rejected.</summary>
		public bool TryGetRejections(List<string> rejectionReasons)
		{
			lock (rejected)
			{
				rejectionReasons.AddRange(rejected.Values.Select(r => r?.GetReason()).Where(r => r != null));
				return rejected.Count != 0;
			}
		}
	}
}

namespace ReLogic.Content.Sources
{
	public interface IContentSource
	{
		IContentValidator ContentValidator { get; set; }
		string FileWatcherPath { get; }
		bool HasAsset(string assetName);
		List<string> GetAllAssetsStartingWith(string assetNameStart);
		string GetExtension(string assetName);
		Stream OpenStream(string assetName);
		void RejectAsset(string assetName, IRejectionReason reason);
		void ClearRejections();
		bool TryGetRejections(List<string> rejectionReasons);
		void Refresh();
	}
}
