namespace App2.ViewModels
{
    /// <summary>
    /// The few facts about an offer that the banners show and that the step managers send on when
    /// a step creates or adds to an issue.
    /// </summary>
    public class OfferMiniViewModel
    {
        public int? OfferID { get; set; }
        public int? GivenOfferID { get; set; }
        public string OfferName { get; set; }
        public string ShortDescription { get; set; }
        public string BackgroundImage { get; set; }
    }
}
