using System;
using UnityEngine;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// One parameter of an <see cref="Animator"/>, set up in the inspector (animator and parameter name),
	/// so that a component can drive it without knowing the animator.
	/// </summary>
	[Serializable]
	public class AnimatorParameter
	{
		[SerializeField]
		private Animator _animator;
		[SerializeField]
		private string _name;

		/// <summary>
		/// Sets the parameter as a bool.
		/// </summary>
		public bool Bool
		{
			set { _animator.SetBool(_name, value); }
		}

		/// <summary>
		/// Gets or sets the parameter as an int.
		/// </summary>
		public int Int
		{
			get { return _animator.GetInteger(_name); }
			set { _animator.SetInteger(_name, value); }
		}

		/// <summary>
		/// Sets (true) or resets (false) the parameter as a trigger.
		/// </summary>
		public bool Trigger
		{
			set
			{
				if(value)
				{
					_animator.SetTrigger(_name);
				}
				else
				{
					_animator.ResetTrigger(_name);
				}
			}
		}
	}
}
