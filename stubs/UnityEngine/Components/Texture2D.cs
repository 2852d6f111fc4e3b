// Stand-in for UnityEngine.Texture2D (Unity engine): keeps its pixels; ReadPixels reads an unrendered (black) screen; EncodeToJPG writes an own plain format ("TX2D", width, height, ARGB bytes) that LoadImage reads back.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		public TextureFormat format = TextureFormat.ARGB32;
		public int mipmapCount = 1;
		public Color[] pixels;

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			this.width = width;
			this.height = height;
			format = textureFormat;
			pixels = new Color[width * height];
			if (mipChain)
				for (int s = Math.Max(width, height); s > 1; s >>= 1)
					mipmapCount++;
		}

		public Color GetPixel(int x, int y)
		{
			// Always clamps, unlike Unity, which clamps or repeats by the texture's wrap mode.
			x = Mathf.Clamp(x, 0, width - 1);
			y = Mathf.Clamp(y, 0, height - 1);
			return pixels[y * width + x];
		}

		/// <summary>
		/// Always writes opaque black, unlike Unity, which copies the pixels of the active render
		/// target.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					if (destX + x < width && destY + y < height)
						pixels[(destY + y) * width + destX + x] = new Color(0f, 0f, 0f, 1f);
		}

		/// <summary>
		/// Does nothing here; Unity uploads the pixel changes to the GPU.
		/// </summary>
		public void Apply()
		{
		}

		public byte[] GetRawTextureData()
		{
			byte[] data = new byte[pixels.Length * 4];
			for (int i = 0; i < pixels.Length; i++)
			{
				Color32 c = pixels[i];
				data[i * 4] = c.a;
				data[i * 4 + 1] = c.r;
				data[i * 4 + 2] = c.g;
				data[i * 4 + 3] = c.b;
			}
			return data;
		}

		public void LoadRawTextureData(byte[] data)
		{
			if (data.Length < pixels.Length * 4)
				throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
			for (int i = 0; i < pixels.Length; i++)
				pixels[i] = new Color32(data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3], data[i * 4]);
		}

		/// <summary>
		/// quality is ignored.
		/// </summary>
		public byte[] EncodeToJPG(int quality)
		{
			MemoryStream ms = new MemoryStream();
			BinaryWriter w = new BinaryWriter(ms);
			w.Write(Encoding.ASCII.GetBytes("TX2D"));
			w.Write(width);
			w.Write(height);
			w.Write(GetRawTextureData());
			w.Flush();
			return ms.ToArray();
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length < 12 || Encoding.ASCII.GetString(data, 0, 4) != "TX2D")
				return false;
			int w = BitConverter.ToInt32(data, 4);
			int h = BitConverter.ToInt32(data, 8);
			if (w < 0 || h < 0 || data.Length < 12 + w * h * 4)
				return false;
			width = w;
			height = h;
			format = TextureFormat.ARGB32;
			pixels = new Color[w * h];
			byte[] raw = new byte[w * h * 4];
			Array.Copy(data, 12, raw, 0, raw.Length);
			LoadRawTextureData(raw);
			return true;
		}
	}
}
