namespace App2.Managers
{
    /// <summary>
    /// What a consent step knows before its contract is fetched.
    /// </summary>
    public class ContractInfo
    {
        public int ProductID { get; set; }
    }
}
