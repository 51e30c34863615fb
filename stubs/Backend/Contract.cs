// Stand-in for the backend's consents: a consent is saved once signed through the identity
// service's signing (the signature must be one it gave the logged-in resident). The consent
// texts are the data file's Data.Contracts by ProductID.
using _WELVOTRO.MobileCommon;

namespace Backend
{
    public partial class State
    {
        [Api]
        public GetContractResponse GetContract(Call c, GetContractRequest r) =>
            new GetContractResponse { ProductContract = Data.Contracts.FirstOrDefault(m => m.ProductID == r.ProductID) ?? throw Error("Samtycket finns inte.") };

        [Api]
        public IssueItemContractResponse SaveIssueItemContract(Call c, SaveIssueItemContractRequest r)
        {
            var contract = r.IssueItemContract ?? throw Error("Samtycket saknas.");
            if (r.SaveGUID != null && saved.TryGetValue(r.SaveGUID.Value, out var done))
                return new IssueItemContractResponse { IssueID = done.IssueID, IssueItemID = int.Parse(done.IssueItemID) };
            if (signatures.GetValueOrDefault(r.Signature ?? "") != c.Login)
                throw Error("Underskriften kunde inte verifieras.");
            CheckText(r.IssueHeader);
            var issue = IssueFor(c, contract.IssueID, r.OfferID, r.GivenOfferID, r.IssueHeader);
            var item = Copy(contract);
            item.IssueItemID = NewID().ToString();
            item.IssueID = issue.IssueID;
            item.Header ??= Data.Contracts.FirstOrDefault(m => m.ProductID == contract.ProductID)?.Header ?? "Samtycke";
            item.SignedByResidentTimestamp = DateTime.Now;
            if (c.Login != c.Subject)
            {
                var agent = Resident(c.Login).Profile;
                item.CreatedByAgentResidentProfileID = agent.ResidentProfileID;
                item.CreatedByAgentResidentProfileName = agent.FirstName + " " + agent.LastName;
            }
            issue.IssueItemContractList.Add(item);
            Attach(issue, contract.BehaviourNodeID, m => m.PathwayProductList.Any(p => p.ProductID == contract.ProductID), item.IssueItemID, 3, item.Header);
            if (r.SaveGUID != null)
                saved[r.SaveGUID.Value] = (issue.IssueID, item.IssueItemID);
            return new IssueItemContractResponse { IssueID = issue.IssueID, IssueItemID = int.Parse(item.IssueItemID) };
        }
    }
}
