/*
 * A Banner holds a list of orientation-tagged images, and GetImageUrl picks a URL for a requested
 * orientation, falling back from landscape to portrait.
 */
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{
    public class Banner
    {
        public List<BannerImage> Images = new List<BannerImage>();

        public Banner()
        {

        }

        /// <summary>
        /// The first image with the requested orientation wins if there are duplicates. If none
        /// matches, Landscape retries as Portrait and Portrait gives string.Empty. The recursion
        /// ends because Portrait never recurses. For example, with only a Portrait image, a
        /// Landscape request returns the Portrait URL.
        /// </summary>
        public string GetImageUrl(BannerImage.OrientationType type)
        {
            foreach (BannerImage img in Images)
            {
                if (img.Orientation == type)
                {
                    return img.Url;
                }
            }

            switch (type)
            {
                case BannerImage.OrientationType.Portrait:
                    return string.Empty;
                case BannerImage.OrientationType.Landscape:
                    return GetImageUrl(BannerImage.OrientationType.Portrait);
            }

            return string.Empty;
        }
    }

    public class BannerImage
    {
        public enum OrientationType
        {
            Portrait = 0,
            Landscape = 1
        }

        public string Url { get; set; }
        public OrientationType Orientation;

        public BannerImage()
        {

        }
    }
}
