namespace App2
{
    /// <summary>
    /// How a PathwayControl lets its steps be used: FullInteraction opens any step that can be
    /// opened, Proceed leaves the next step to the page's "Nästa" button, ReadOnly opens nothing
    /// and NoFunctionality also dims the step texts. Start, on an offer not yet begun, is Proceed:
    /// its first step is opened with the page's button.
    /// </summary>
    public enum PathwayControlMode
    {
        FullInteraction,
        Proceed,
        ReadOnly,
        NoFunctionality,
        Start = Proceed
    }
}
