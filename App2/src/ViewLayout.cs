namespace App2
{
    /// <summary>
    /// How the video meeting lays out the other participants. The options popup calls the
    /// one-big-video layout Focus, the meeting page calls it One.
    /// </summary>
    public enum ViewLayout
    {
        One,
        Double,
        Gallery,
        Focus = One,
    }
}
