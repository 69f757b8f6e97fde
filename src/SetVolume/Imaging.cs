using System;
using System.Drawing;

namespace SetVolume
{
	/// <summary>
	/// The device's imaging library: it loads image files and draws them onto a device context.
	/// </summary>
	public interface IImagingFactory
	{
		void CreateImageFromFile(string filename, out IImage image);
	}

	public interface IImage
	{
		void GetImageInfo(out ImageInfo imageInfo);

		/// <summary>
		/// dstRect holds the left and top edges in X and Y, and the right and bottom edges in
		/// Width and Height.
		/// </summary>
		void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect);
	}

	public struct ImageInfo
	{
		public uint Width;
		public uint Height;
	}
}
