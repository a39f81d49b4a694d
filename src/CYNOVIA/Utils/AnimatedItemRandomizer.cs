using System.Collections.Generic;
using UnityEngine;
using CYNOVIA.ProcessManagement;

namespace CYNOVIA.Utils
{
	/// <summary>
	/// Fires the trigger of one item picked at random from a list, again and again after a random delay,
	/// so that a group of items (the tokens of the token selector) animate one at a time.
	/// </summary>
	public class AnimatedItemRandomizer : ManagedMonoBehaviour
	{
		[SerializeField]
		private float _minDelay = 1f;
		[SerializeField]
		private float _maxDelay = 3f;
		[SerializeField]
		private List<AnimatorParameter> _animatedItems = new List<AnimatorParameter>();

		private float _nextTime;

		/// <summary>
		/// The items to animate.
		/// </summary>
		public List<AnimatorParameter> AnimatedItems
		{
			get { return _animatedItems; }
		}

		protected override void OnManagedEnable()
		{
			_nextTime = Time.time + Random.Range(_minDelay, _maxDelay);
			EnableUpdate();
		}

		public override void ManagedUpdate()
		{
			if(Time.time >= _nextTime)
			{
				_nextTime = Time.time + Random.Range(_minDelay, _maxDelay);

				if(_animatedItems.Count > 0)
				{
					_animatedItems[Random.Range(0, _animatedItems.Count)].Trigger = true;
				}
			}
		}
	}
}
