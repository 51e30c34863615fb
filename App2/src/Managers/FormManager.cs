using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using _WELVOTRO.MobileCommon.Forms;
using App2.ViewModels;

namespace App2.Managers
{
    /// <summary>
    /// Holds one form while it is answered or shown: the form, the answers given so far, the
    /// answers saved before, and the skip rules that decide which question comes next.
    /// </summary>
    public class FormManager
    {
        private Task<GetFormResponse> LoadTask { get; set; }

        public OfferMiniViewModel OfferMiniViewModel { get; set; }

        public PathwayStep PathwayStep { get; set; }

        public FormInfo FormInfo { get; set; }

        /// <summary>
        /// The submitted form item; set when a submitted form is opened.
        /// </summary>
        public IssueItemForm IssueItemForm { get; set; }

        public Form Form { get; private set; }

        /// <summary>
        /// The answers saved for IssueItemForm, read by GetIssueItemFormResponse.
        /// </summary>
        public FormAnswer SavedFormAnswer { get; private set; }

        /// <summary>
        /// At most one answer per FormItemID; the question pages replace their own entry.
        /// </summary>
        public List<FormItemAnswer> InProgressFormItemAnswerList { get; set; } = new List<FormItemAnswer>();

        /// <summary>
        /// Starts fetching the form of FormInfo.ProductID in the background; GetFormResponse then
        /// waits for this fetch instead of making a new one. A failed fetch is made again.
        /// </summary>
        public void LoadForm()
        {
            if (LoadTask == null || (LoadTask.IsCompleted && !ServiceClient.IsOk(LoadTask.Result)))
                LoadTask = FetchForm();
        }

        public Task<GetFormResponse> GetFormResponse()
        {
            LoadForm();
            return LoadTask;
        }

        private async Task<GetFormResponse> FetchForm()
        {
            var request = new GetFormRequest
            {
                ProductID = FormInfo.ProductID ?? 0,
                PersonalNumber = FormInfo.PersonalNumber
            };
            var resp = await ServiceClient.Post<GetFormResponse, GetFormRequest>("GetForm", request);
            if (ServiceClient.IsOk(resp))
                Form = resp.Form;
            return resp;
        }

        /// <summary>
        /// Fetches the form and the saved answers of FormInfo.IssueItemID.
        /// </summary>
        public async Task<GetIssueItemFormResponse> GetIssueItemFormResponse()
        {
            var request = new GetIssueItemFormRequest
            {
                IssueItemID = FormInfo.IssueItemID,
                PersonalNumber = FormInfo.PersonalNumber
            };
            var resp = await ServiceClient.Post<GetIssueItemFormResponse, GetIssueItemFormRequest>("GetIssueItemForm", request);
            if (ServiceClient.IsOk(resp))
            {
                Form = resp.Form;
                SavedFormAnswer = resp.FormAnswer;
            }
            return resp;
        }

        /// <summary>
        /// The index of the first form item after formItemIndex whose conditions are met by the
        /// answers on the path taken (formItemIndexList), or null when no item is left. Every
        /// FormItemAndCondition must have at least one FormItemOrCondition met; an item without
        /// conditions is always shown.
        /// </summary>
        public int? GetNextIndex(int formItemIndex, List<int> formItemIndexList)
        {
            var answers = GetFinalFormItemAnswerList(formItemIndexList);

            for (int i = formItemIndex + 1; i < Form.FormItemList.Count; i++)
            {
                var andConditions = Form.FormItemList[i].FormItemAndConditionList ?? new List<FormItemAndCondition>();
                if (andConditions.All(and => and.FormItemOrConditionList.Any(or => IsConditionMet(or, answers))))
                    return i;
            }
            return null;
        }

        /// <summary>
        /// A condition is met when the question it names has an answer; when it names one of the
        /// question's choices (QuestionItemID), that choice must be among the answer's choices.
        /// </summary>
        private bool IsConditionMet(FormItemOrCondition condition, List<FormItemAnswer> answers)
        {
            var formItemIDs = Form.FormItemList.Where(m => m.QuestionID == condition.QuestionID).Select(m => m.FormItemID).ToList();

            return answers.Any(m => formItemIDs.Contains(m.FormItemID) &&
                (condition.QuestionItemID == null || m.QuestionItemAnswerList.Any(n => n.QuestionItemID == condition.QuestionItemID)));
        }

        /// <summary>
        /// The answers of the form items at answeredIndices, in form order. Answers left from items
        /// the user no longer passes (after changing an earlier answer) are dropped.
        /// </summary>
        public List<FormItemAnswer> GetFinalFormItemAnswerList(List<int> answeredIndices)
        {
            return answeredIndices.Distinct().OrderBy(i => i)
                .Select(i => InProgressFormItemAnswerList.FirstOrDefault(m => m.FormItemID == Form.FormItemList[i].FormItemID))
                .Where(m => m != null)
                .ToList();
        }

        public SaveFormAnswerRequest GetSaveFormAnswerRequest(List<int> answeredIndices, int? unitID)
        {
            int.TryParse(FormInfo.IssueItemID, out int issueItemID);

            return new SaveFormAnswerRequest
            {
                IssueID = FormInfo.IssueID,
                GivenOfferID = OfferMiniViewModel?.GivenOfferID,
                OfferID = OfferMiniViewModel?.OfferID,
                UnitID = unitID,
                ProductID = Form.ProductID,
                PersonalNumber = FormInfo.PersonalNumber,
                IssueHeader = FormInfo.Header ?? OfferMiniViewModel?.OfferName,
                FormAnswer = new FormAnswer
                {
                    FormItemAnswerList = GetFinalFormItemAnswerList(answeredIndices),
                    BehaviourNodeID = PathwayStep?.BehaviourNodeID,
                    IssueProcessID = PathwayStep?.IssueProcessID,
                    IssueItemID = issueItemID
                }
            };
        }
    }
}
