namespace App2.Helpers
{
    /// <summary>
    /// The parameter (a double) when the bound value is false, else 0.
    /// </summary>
    public class DoubleIfFalseConverter : DoubleIfTrueConverter
    {
        protected override bool GivesParameterFor => false;
    }
}
