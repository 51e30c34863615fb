namespace App2
{
    /// <summary>
    /// Internal ids of the logged-in main page's tabs, passed to IResidentDependent.ReloadResident.
    /// </summary>
    public enum MainPageEnum
    {
        PalletTab = 4
    }
}
