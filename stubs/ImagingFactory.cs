// Stand-in for the device's imaging library (a COM factory on Windows Mobile): it loads the
// image files with System.Drawing and draws them onto the device context through GDI+.
using System;
using System.Drawing;
using System.IO;

namespace SetVolume
{
	public class ImagingFactory : IImagingFactory
	{
		/// <summary>
		/// The file is opened through a FileStream, so a backslash path maps under MONO_IOMAP. A
		/// missing file throws, as the device's call fails.
		/// </summary>
		public void CreateImageFromFile(string filename, out IImage image) {
			using (FileStream stream = new FileStream(filename, FileMode.Open, FileAccess.Read)) {
				using (Image loaded = Image.FromStream(stream)) {
					image = new BitmapImage(new Bitmap(loaded));
				}
			}
		}

		private class BitmapImage : IImage
		{
			private Bitmap bitmap;

			public BitmapImage(Bitmap bitmap) {
				this.bitmap = bitmap;
			}

			public void GetImageInfo(out ImageInfo imageInfo) {
				imageInfo.Width = (uint)bitmap.Width;
				imageInfo.Height = (uint)bitmap.Height;
			}

			public void Draw(IntPtr hdc, ref Rectangle dstRect, IntPtr srcRect) {
				using (Graphics g = Graphics.FromHdc(hdc)) {
					g.DrawImage(bitmap, dstRect.X, dstRect.Y, dstRect.Width - dstRect.X, dstRect.Height - dstRect.Y);
				}
			}
		}
	}
}
