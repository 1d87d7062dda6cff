/*
 * Integer parsing used for file-name suffixes; int.TryParse writes 0 on failure, so "abc".ToInt()
 * returns 0.
 */
namespace Garvedor.GalleryDownloader.Classes.Extensions
{
    public static class StringEx
    {
        public static int ToInt(this string input)
        {
            return ToInt(input, 0);
        }

        public static int ToInt(this string input, int defaultValue)
        {
            int result = defaultValue;
            int.TryParse(input, out result);
            return result;
        }
    }
}
