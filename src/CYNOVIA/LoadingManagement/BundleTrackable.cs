using SyneMex.AssetBundles.Bundles;
using UnityEngine;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// A load of one bundle or manifest through the <see cref="CYNOVIA.AssetBundles.AssetBundleManager"/>: done when the loader
	/// reports it loaded (<see cref="OnLoaded"/>). A failed load stays not done (the bundle loader logs the error).
	/// </summary>
	public abstract class BundleTrackable : LoadingTrackable
	{
		private BaseBundle _bundle;

		protected BaseBundle Bundle
		{
			get { return _bundle; }
		}

		protected override float OperationProgress
		{
			get { return _bundle != null ? _bundle.progress : 0f; }
		}

		public override void StartLoad()
		{
			_bundle = Load();
		}

		/// <summary>
		/// Starts the load, with <see cref="OnLoaded"/> as its callback.
		/// </summary>
		protected abstract BaseBundle Load();

		protected virtual void OnLoaded(AssetBundle bundle)
		{
			Done();
		}
	}
}
