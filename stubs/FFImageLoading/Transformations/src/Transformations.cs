// Stand-in for FFImageLoading.Transformations: the transformations 002 sets on its cached images, plain
// objects carrying their parameters.
using FFImageLoading.Work;

namespace FFImageLoading.Transformations
{
    public class GrayscaleTransformation : ITransformation
    {
    }

    public class BlurredTransformation : ITransformation
    {
        public double Radius { get; set; }
    }
}
