// Stand-in for Unity's renderers and particles: Renderer, MeshRenderer, MeshFilter, ParticleSystem (engine stand-in; Unity cannot run here).
// Nothing is drawn: the components keep their material, mesh and whether they play.
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField]
		private Material _material;

		public Material material
		{
			get { return _material; }
			set { _material = value; }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField]
		private Mesh _mesh;

		public Mesh mesh
		{
			get { return _mesh; }
			set { _mesh = value; }
		}
	}

	public sealed class ParticleSystem : Component
	{
		/// <summary>A view of the system's emission settings, as Unity's struct is.</summary>
		public struct EmissionModule
		{
			private readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system)
			{
				_system = system;
			}

			public bool enabled
			{
				get { return _system._emissionEnabled; }
				set { _system._emissionEnabled = value; }
			}
		}

		/// <summary>A view of the system's main settings, as Unity's struct is.</summary>
		public struct MainModule
		{
			private readonly ParticleSystem _system;

			internal MainModule(ParticleSystem system)
			{
				_system = system;
			}

			public float duration
			{
				get { return _system._duration; }
			}
		}

		[SerializeField]
		private float _duration = 1f;
		[SerializeField]
		private bool _emissionEnabled = true;

		private bool _playing;

		public bool isPlaying
		{
			get { return _playing; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public void Play()
		{
			_playing = true;
		}

		public void Stop()
		{
			_playing = false;
		}
	}
}
