// Stand-in for FFImageLoading.Forms.Platform's CachedImageRenderer (Android). CachedImage loads its
// sources itself here, so there is no renderer to register.
namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
