/*
 * Holds process-wide static product details: the image, a bin file count, model values, and
 * current and newest firmware and UI versions. Clear empties seven fields but leaves
 * newestFwVersion and newestUiVersion unchanged.
 */
namespace EllaLix
{
    internal class ProductInfo
    {
        public static void Clear()
        {
            ProductInfo.image = "";
            ProductInfo.binFileCount = 0;
            ProductInfo.modelKey = "";
            ProductInfo.modelName = "";
            ProductInfo.currentModelKey = "";
            ProductInfo.currentFwVersion = "";
            ProductInfo.currentUiVersion = "";
        }

        public static string image = "";

        public static int binFileCount = 0;

        public static string modelKey = "";

        public static string modelName = "";

        public static string newestFwVersion = "";

        public static string newestUiVersion = "";

        public static string currentModelKey = "";

        public static string currentFwVersion = "";

        public static string currentUiVersion = "";
    }
}
