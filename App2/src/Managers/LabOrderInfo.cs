namespace App2.Managers
{
    /// <summary>
    /// What a lab order step knows, and the delivery address proposed for a test kit.
    /// </summary>
    public class LabOrderInfo
    {
        public int? IssueID { get; set; }

        public string PersonalNumber { get; set; }

        public int ProductID { get; set; }

        public string Header { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string PostalCode { get; set; }

        public string City { get; set; }
    }
}
