// Stand-in for the backend's forms: the data file's forms by ProductID, and answers saved as a
// form item of the issue, which can be edited until the form is sent to a unit.
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;

namespace Backend
{
    public partial class State
    {
        /// <summary>The saved answers by issue item ID, as they were posted.</summary>
        public readonly Dictionary<string, SaveFormAnswerRequest> FormAnswers = new();

        Form FormOf(int productID) => Data.Forms.FirstOrDefault(m => m.ProductID == productID) ?? throw Error("Formuläret finns inte.");

        [Api]
        public GetFormResponse GetForm(Call c, GetFormRequest r) => new GetFormResponse { Form = FormOf(r.ProductID) };

        [Api]
        public GetIssueItemFormResponse GetIssueItemForm(Call c, GetIssueItemFormRequest r)
        {
            var item = Item<IssueItemForm>(c, int.Parse(r.IssueItemID)).Item;
            var saved = FormAnswers[item.IssueItemID];
            return new GetIssueItemFormResponse { Form = FormOf(saved.ProductID), FormAnswer = saved.FormAnswer };
        }

        /// <summary>A new form (FormAnswer.IssueItemID 0) or an edit; a form sent to a unit can no longer be edited.</summary>
        [Api]
        public SaveFormAnswerResponse SaveFormAnswer(Call c, SaveFormAnswerRequest r)
        {
            var answer = r.FormAnswer ?? throw Error("Svaren saknas.");
            answer.FormItemAnswerList?.SelectMany(m => m.QuestionItemAnswerList ?? new()).ToList().ForEach(m => CheckText(m.Value));
            if (r.UnitID != null && !Data.Settings.UnitList.Any(m => m.UnitID == r.UnitID))
                throw Error("Enheten finns inte.");
            Issue issue;
            IssueItemForm item;
            if (answer.IssueItemID > 0)
            {
                (issue, item) = Item<IssueItemForm>(c, answer.IssueItemID);
                if (!item.CanBeEdited)
                    throw Error("Formuläret kan inte längre ändras.");
                FormAnswers[item.IssueItemID].FormAnswer = answer;
            }
            else
            {
                FormOf(r.ProductID);
                issue = IssueFor(c, r.IssueID, r.OfferID, r.GivenOfferID, r.IssueHeader);
                if (issue.Pathway.PathwayStepList.Any(m => answer.BehaviourNodeID > 0 && m.BehaviourNodeID == answer.BehaviourNodeID && m.StepStatus != StepStatusEnum.NotStarted))
                    throw Error("Formuläret är redan sparat i ärendet.", "ResultCodeFormAnswerAlreadySaved");
                item = new IssueItemForm { IssueItemID = NewID().ToString() };
                answer.IssueItemID = int.Parse(item.IssueItemID);
                issue.IssueItemFormList.Add(item);
                FormAnswers[item.IssueItemID] = r;
                Attach(issue, answer.BehaviourNodeID, m => m.PathwayProductList.Any(p => p.ProductID == r.ProductID), item.IssueItemID, 3, FormOf(r.ProductID).Name);
            }
            item.UnitID = r.UnitID ?? item.UnitID;
            item.CanBeEdited = item.UnitID == null;
            item.SavedTimestamp = DateTime.Now;
            return new SaveFormAnswerResponse { IssueID = issue.IssueID };
        }
    }
}
