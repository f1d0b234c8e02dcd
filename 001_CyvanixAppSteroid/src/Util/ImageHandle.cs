/*
 * Wraps a Java-side image object on Android and converts its packed pixel ints into Unity colors.
 * LoadImage must be called first because it creates the Java object. Until then the size getters
 * return 0 and the pixel getters return null. Both pixel getters unpack ARGB values from each int
 * and copy rows last-first, matching Unity's bottom-row-first pixel arrays. Release frees the
 * bitmap on the Java side.
 */
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    public class ImageHandle
    {
        AndroidJavaObject objImageHandle;

        public ImageHandle()
        {
        }

        public void LoadImage(byte[] data)
        {
            // Each call creates a new Java object and replaces the reference to any earlier one.
            this.objImageHandle = new AndroidJavaObject("com.cyvanix.sdk.unity.ImageHandle");
            this.objImageHandle.Call("LoadImage", data);
        }

        public int GetWidth()
        {
            if (objImageHandle != null)
            {
                return this.objImageHandle.Call<int>("GetWidth");
            }
            return 0;
        }

        public int GetHeight()
        {
            if (objImageHandle != null)
            {
                return this.objImageHandle.Call<int>("GetHeight");
            }
            return 0;
        }

        public Color32[] GetPixels32(int start, int length)
        {

            if (objImageHandle == null) return null;

            int[] pixels = this.objImageHandle.Call<int[]>("GetPixels");
            int imageWidth = this.GetWidth();
            int imageHeight = this.GetHeight();
            Color32[] colors = new Color32[imageWidth * imageHeight];
            int i = 0;
            // Output index 0 takes source row imageHeight-1, so the source's last row becomes the
            // first row of the result.
            for (int y = imageHeight - 1; y >= 0; y--)
            {
                for (int x = 0; x < imageWidth; x++)
                {
                    colors[i] = new Color32();
                    // Example: the int 0xFF102030 unpacks to a 255, r 16, g 32 and b 48.
                    colors[i].a = ((byte)((255 & (pixels[x + (y * imageWidth)] >> 24)))); //a
                    colors[i].r = ((byte)((255 & (pixels[x + (y * imageWidth)] >> 16)))); //r
                    colors[i].g = ((byte)((255 & (pixels[x + (y * imageWidth)] >> 8)))); //g
                    colors[i].b = ((byte)((255 & (pixels[x + (y * imageWidth)])))); //b
					i++;
                }
            }
            return colors;
        }
		

		/// <summary>
		/// 指定したブロックのRGB値を配列にして返す。ブロックのサイズを画像と同じにすると全ピクセルのRGB値を取得する。
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="blockWidth"></param>
		/// <param name="blockHeight"></param>
		/// <returns></returns>
		public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
		{
			if (objImageHandle == null) {
				return null;
			}
			
			// The Java side is expected to return blockWidth times blockHeight ints for the block
			// at x, y, and the loop indexes by block width, not image width.
			int[] pixels = this.objImageHandle.Call<int[]>("GetPixels", x, y, blockWidth, blockHeight );
			
			Color[] colors = new Color[blockWidth * blockHeight];
			int i = 0;
			for (int ty = blockHeight-1; ty >= 0; ty--) {
				for (int tx = 0; tx < blockWidth; tx++) {
					colors [i] = new Color ();	
					// Each channel is scaled to the range 0 to 1, so a byte of 128 becomes about
					// 0.502.
					colors [i].a = ((byte)(255 & (pixels [tx + (ty * blockWidth)] >> 24))) / 255.0f; //a
					colors [i].r = ((byte)(255 & (pixels [tx + (ty * blockWidth)] >> 16))) / 255.0f; //r
					colors [i].g = ((byte)(255 & (pixels [tx + (ty * blockWidth)] >> 8))) / 255.0f; //g
					colors [i].b = ((byte)(255 & (pixels [tx + (ty * blockWidth)]))) / 255.0f; //b
					i++;
				}
			}
			return colors;
		}
        /// <summary>
        /// Bitmapを開放します
        /// </summary>
        public void Release()
        {
            if (this.objImageHandle != null)
            {
                this.objImageHandle.Call("Release");
            }
        }
    }
}
