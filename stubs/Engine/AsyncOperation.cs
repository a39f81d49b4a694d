// Stand-in for Unity's UnityEngine.AsyncOperation (engine stand-in; Unity cannot run here): completes on a later frame.
using System;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		private bool _isDone;

		public bool isDone { get { return _isDone; } }
		public virtual float progress { get { return _isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		public event Action<AsyncOperation> completed;

		/// <summary>Marks the operation done and raises completed.</summary>
		protected internal void Complete()
		{
			if (_isDone)
			{
				return;
			}
			_isDone = true;
			completed?.Invoke(this);
		}

		/// <summary>Runs the work at the start of the next frame, then completes (the engine's operations finish on a later frame).</summary>
		internal void CompleteNextFrame(Action work)
		{
			EngineLoop.AddFrameCallback(() =>
			{
				try
				{
					work?.Invoke();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
				Complete();
				return true;
			});
		}
	}
}
