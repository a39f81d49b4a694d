using SyneMex.LoadingManagement;

namespace CYNOVIA.LoadingManagement
{
	/// <summary>
	/// What the game's loading trackables share: done once the load calls <see cref="Done"/>, and until then the progress
	/// of the operation it started.
	/// </summary>
	public abstract class LoadingTrackable : ILoadingTrackable
	{
		private bool _isDone;

		public virtual bool isDone
		{
			get { return _isDone; }
		}

		public float progress
		{
			get { return isDone ? 1f : OperationProgress; }
		}

		public uint weight { get; set; }

		public abstract void StartLoad();

		/// <summary>
		/// The progress of the started operation while it runs.
		/// </summary>
		protected virtual float OperationProgress
		{
			get { return 0f; }
		}

		/// <summary>
		/// Marks the load done.
		/// </summary>
		protected virtual void Done()
		{
			_isDone = true;
		}
	}
}
