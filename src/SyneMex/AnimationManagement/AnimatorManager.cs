using UnityEngine;

namespace SyneMex.AnimationManagement
{
	/// <summary>
	/// Sets and reads the parameters of an <see cref="Animator"/>.
	/// Calls on an animator that is missing or destroyed are ignored, so views may drive animators they do not always have.
	/// </summary>
	public class AnimatorManager
	{
		private readonly Animator _animator;

		/// <summary>
		/// Initializes a new instance of the <see cref="AnimatorManager"/> class.
		/// </summary>
		/// <param name="animator">The animator whose parameters are managed.</param>
		public AnimatorManager(Animator animator)
		{
			_animator = animator;
		}

		/// <summary>
		/// Sets a bool parameter.
		/// </summary>
		public void SetParameter(string name, bool value)
		{
			if(_animator != null)
			{
				_animator.SetBool(name, value);
			}
		}

		/// <summary>
		/// Sets an int parameter.
		/// </summary>
		public void SetParameter(string name, int value)
		{
			if(_animator != null)
			{
				_animator.SetInteger(name, value);
			}
		}

		/// <summary>
		/// Sets a float parameter.
		/// </summary>
		public void SetParameter(string name, float value)
		{
			if(_animator != null)
			{
				_animator.SetFloat(name, value);
			}
		}

		/// <summary>
		/// Sets a trigger parameter.
		/// </summary>
		public void SetTrigger(string name)
		{
			if(_animator != null)
			{
				_animator.SetTrigger(name);
			}
		}

		/// <summary>
		/// Gets a bool parameter, false without an animator.
		/// </summary>
		public bool GetBoolParameter(string name)
		{
			return _animator != null && _animator.GetBool(name);
		}

		/// <summary>
		/// Gets a float parameter, 0 without an animator.
		/// </summary>
		public float GetFloatParameter(string name)
		{
			return _animator != null ? _animator.GetFloat(name) : 0f;
		}
	}
}
