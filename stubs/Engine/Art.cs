// Stand-in for Unity's art assets: Texture, Texture2D, Sprite, AudioClip, Material, Mesh, TextAsset
// (engine stand-in; Unity cannot run here). Art is always a blank placeholder that keeps only what the code reads back.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }
		public virtual int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		private Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		/// <summary>A blank texture the size that a PNG's header gives (1x1 for other data).</summary>
		internal static Texture2D FromImageData(byte[] data)
		{
			bool png = data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
			return png ? new Texture2D(ReadBigEndian(data, 16), ReadBigEndian(data, 20)) : new Texture2D(1, 1);
		}

		private static int ReadBigEndian(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}
	}

	public sealed class Sprite : Object
	{
		public Rect rect { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { rect = rect, name = texture != null ? texture.name : string.Empty };
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public class Material : Object
	{
		[SerializeField]
		private Texture _mainTexture;
		[SerializeField]
		private Color _color = Color.white;
		private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

		private Material()
		{
		}

		public Color color
		{
			get { return _color; }
			set { _color = value; }
		}

		public Texture mainTexture
		{
			get { return _mainTexture; }
			set { _mainTexture = value; }
		}

		public void SetFloat(string propertyName, float value)
		{
			_floats[propertyName] = value;
		}
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
	}

	/// <summary>A text file from Resources or a bundle: its text and bytes.</summary>
	public sealed class TextAsset : Object
	{
		private readonly byte[] _bytes;

		private TextAsset() : this(new byte[0])
		{
		}

		internal TextAsset(byte[] bytes)
		{
			_bytes = bytes;
		}

		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
		public byte[] bytes { get { return _bytes; } }
	}
}
