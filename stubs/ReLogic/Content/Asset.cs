// Stand-in for ReLogic's content assets: an asset holds its value once loaded.
using System;

namespace ReLogic.Content
{
	public enum AssetState { NotLoaded, Loading, Loaded }

	public enum AssetRequestMode { DoNotLoad, AsyncLoad, ImmediateLoad }

	public class Asset<T> where T : class
	{
		public static readonly Asset<T> Empty = new Asset<T>("");

		public Asset(string name) { Name = name; }

		public Asset(string name, T value) : this(name) { Value = value; }

		public string Name { get; }
		public T Value { get; private set; }
		public AssetState State => Value == null ? AssetState.NotLoaded : AssetState.Loaded;
		public bool IsLoaded => Value != null;
		public bool IsDisposed { get; private set; }

		/// <summary>Stand-in only: hands the loaded value to the asset.</summary>
		public void SetValue(T value) => Value = value;
		public void Wait() { }
		public void Dispose() { IsDisposed = true; }
	}
}
