// Stand-in for FFImageLoading's ITransformation: what a cached image's Transformations list holds.
namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }
}
