/*
 * Routes a pathway step to the page that should open for it, either a flow that creates a new item
 * or a view of an item the issue already holds. OpenPathwayStep branches on the step's StepStatus.
 * Status 1 starts a booking, form, lab order, drop-in or contract flow, or first opens a product
 * chooser. Statuses 2 and 3 search the issue's item lists by IssueItemID and open the first
 * existing item found. The openers that call the server first raise the caller's busy callback,
 * check the reply with ServiceClient, then push a page and lower the callback;
 * GetPreSelectedUnitID decides when a unit can be picked without asking the user.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;
using App2.Managers;
using App2.ViewModels;
using App2.Views;
using System.Linq;
using System.Threading.Tasks;

namespace App2.Helpers
{
    /// <summary>
    /// Stateless static helper: it keeps no fields, reads shared data from App.Current (profile,
    /// settings, issue manager, main page), and exposes OpenPathwayStep as an extension method on
    /// INavigation, plus GetPreSelectedUnitID.
    /// </summary>
    public static class PathwayHelper
    {
        /// <summary>
        /// Entry point. Steps whose StepStatus is not 1, 2 or 3 open nothing. The optional managers
        /// let a caller hand over a manager it already holds; the new-item openers use it as is and
        /// only build their own when it is null. The busy callback and its argument are passed
        /// through unchanged to the openers that fetch data.
        /// </summary>
        public static async Task OpenPathwayStep(
            this INavigation			            nav,
            PathwayStep 			                pathwayStep,
            Pathway	                                pathway,
            Issue               		            issue,
            string 			                        header,
            OfferMiniViewModel                      offerMiniViewModel,
            int?     		                        cameFromUnitID,
            Action<bool, object>                    changeBusyStateAction,
            object                                  changeBusyStateActionArg,
            int? 			                selectedProductID = null,
            FormManager	                            formManager = null,
            BookingManager                          bookingManager = null,
            LabOrderManager                         labOrderManager = null,
            ContractManager                         contractManager = null)
        {
            // Status 1 is the branch that starts new items; here the step has no existing issue
            // item to look up.
            if (pathwayStep.StepStatus == 1)
            {
                // BehaviourNodeType 5 goes to the information page in both status branches, ahead
                // of any product handling.
                if (pathwayStep.BehaviourNodeType == 5)
                {
                    await OpenPathwayStepInformation(nav, pathwayStep, pathway,
                        issue, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg);
                }
                else 
                {
                    // When the step has several products and the caller has not named one, the
                    // product selection page opens and nothing else happens in this call. An
                    // explicit selectedProductID skips the chooser even for multi-product steps.
                    if( pathwayStep.HasMultipleProducts == true && 
                        ! selectedProductID.HasValue)
                    {
                        await OpenPathwayStepSelectProduct(nav, pathwayStep, pathway,
                        issue,	header, offerMiniViewModel, cameFromUnitID);
                    }
                    else
                    {
                        PathwayProduct pathwayProduct;

                        if (selectedProductID.HasValue)
                        {
                            // The chosen product is matched by ProductID; SingleOrDefault yields
                            // null when no entry matches.
                            pathwayProduct = pathwayStep.PathwayProductList.SingleOrDefault(x => x.ProductID == selectedProductID);
                        }
                        else
                        {
                            // With no selection, the first product in the list is taken, so a
                            // single-product step must have at least one entry in
                            // PathwayProductList.
                            pathwayProduct = pathwayStep.PathwayProductList[0];
                        }

                        // ProductType picks the opener: 1 goes to booking, 2 to form, 5 to lab
                        // order, 9 to drop-in and 10 to contract. Any other value falls through
                        // and opens nothing.
                        if(pathwayProduct.ProductType == 1)
                        {
                            await OpenPathwayStepNewBooking(nav, pathwayStep, pathwayProduct, pathway, issue,
                                header, offerMiniViewModel, cameFromUnitID, bookingManager);
                        }
                        else if(pathwayProduct.ProductType == 2)
                        {
                            await OpenPathwayStepNewForm(nav, pathwayStep, pathwayProduct, pathway, issue,
                                header, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg,
                                formManager, cameFromUnitID);
                        }
                        else if (pathwayProduct.ProductType == 5)
                        {
                            await OpenPathwayStepNewLabOrder(nav, pathwayStep, pathwayProduct, pathway, issue,
                                header, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg, 
                                labOrderManager);
                        }
                        else if (pathwayProduct.ProductType == 9)
                        {
                            await OpenPathwayStepNewDropIn(nav, pathwayStep, pathwayProduct, pathway, issue,
                                header, offerMiniViewModel, cameFromUnitID);
                        }
                        else if (pathwayProduct.ProductType == 10)
                        {
                            await OpenPathwayStepNewContract(nav, pathwayStep, pathwayProduct, pathway, issue,
                                offerMiniViewModel, cameFromUnitID, changeBusyStateAction, changeBusyStateActionArg,
                                contractManager);
                        }
                    }
                }
            }
            else if(pathwayStep.StepStatus == 2 || 
                pathwayStep.StepStatus == 3)
            {
                // Statuses 2 and 3 look at an item that already exists. Information steps are
                // checked first and return early, so they never reach the item-list searches
                // below.
                if (pathwayStep.BehaviourNodeType == 5)
                {
                    await OpenPathwayStepInformation(nav, pathwayStep, pathway,
                        issue, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg);
                    return;
                }

                // The lookups run in a fixed order: booking, conversation, form, invitation
                // letter, lab order, drop-in, contract, then pregnancy. The first list holding the
                // step's IssueItemID wins, and each branch returns at once. If none match, nothing
                // opens.
                var issueItemBooking = issue.IssueItemBookingList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);

                if (issueItemBooking != null)
                {
                    // Existing bookings open without the busy callback and without any server call
                    // here.
                    await OpenPathwayStepExistingBooking(nav, issueItemBooking, issue);
                    return;
                }

                // A conversation match opens the chat. Only the step is passed on, so the chat is
                // located by the step's IssueItemID rather than by the matched entry.
                var issueItemConversation2 = issue.IssueItemConversation2List.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemConversation2 != null)
                {
                    await OpenPathwayStepExistingConversation(nav, pathwayStep, changeBusyStateAction, changeBusyStateActionArg);
                    return;
                }

                var issueItemForm = issue.IssueItemFormList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemForm != null)
                {
                    // Forms are checked after conversations, so an IssueItemID present in both
                    // lists opens as a conversation.
                    await OpenPathwayStepExistingForm(nav, pathwayStep, issue, header, issueItemForm, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg);
                    return;
                }

                var issueItemInvitationLetter = issue.IssueItemInvitationLetterList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemInvitationLetter != null)
                {
                    await OpenPathwayStepExistingInvitationLetter(nav, issueItemInvitationLetter);
                    return;
                }

                // The EP entry's IssueItemID is turned into text before comparing it with the
                // step's IssueItemID, unlike the other lookups, which compare directly.
                var issueItemEP = issue.IssueItemEPList.FirstOrDefault(x => x.IssueItemID.ToString() == pathwayStep.IssueItemID);
                if (issueItemEP != null)
                {
                    await OpenPathwayStepExistingLabOrder(nav, issueItemEP, issue);
                    return;
                }

                // Drop-ins are not read from a list on the issue; the view model comes from
                // App.Current.IssueManager, keyed by the step's IssueItemID.
                var issueItemDropIn = App.Current.IssueManager.GetIssueItemDropInViewModel(pathwayStep.IssueItemID);
                if (issueItemDropIn != null)
                {
                    await OpenPathwayStepExistingDropIn(nav, issueItemDropIn, issue);
                    return;
                }

                // Contract matches go to an opener that loads contract data from the server before
                // showing the page.
                var issueItemContract= issue.IssueItemContractList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemContract != null)
                {
                    await OpenPathwayStepExistingContract(nav, pathwayStep, issue, issueItemContract, offerMiniViewModel, changeBusyStateAction, changeBusyStateActionArg);
                    return;
                }

                // Pregnancy is the last kind tried; its page is built asynchronously before it is
                // pushed.
                var issueItemPregnancy = issue.IssueItemPregnancyList.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);
                if (issueItemPregnancy != null)
                {
                    await OpenPathwayStepExistingPregnancy(nav, issueItemPregnancy, issue);
                    return;
                }
            }
        }

        /// <summary>
        /// Returns a unit to use without asking the user, or null when the user must choose. For
        /// example, with candidates {3,7} and cameFromUnitID 7 it returns 7. With candidates {3}
        /// and no cameFromUnitID it returns 3. With candidates {3} and cameFromUnitID 7 it returns
        /// null, as it also does for {3,4} or for no candidates.
        /// </summary>
        public static int? GetPreSelectedUnitID(int? cameFromUnitID,
            PathwayProduct pathwayProduct)
        {
            // The candidate list stays empty unless one of the two branches fills it. An empty
            // list always yields null below.
            List<int> unitIDList = new List<int>();

            // When UseUnitIDList is set, the product's own list is used, with a null list treated
            // as empty.
            if (pathwayProduct.UseUnitIDList)
            {
                unitIDList = pathwayProduct.UnitIDList ?? new List<int>();
            }
            else if (pathwayProduct.ProductType == 1)
            {
                // Otherwise, only ProductType 1 derives candidates: every unit in the app settings
                // whose ProductIDList contains this product.
                unitIDList = App.Current.Settings.UnitList
                    .Where(m => m.ProductIDList.Contains(pathwayProduct.ProductID))
                    .Select(m => m.UnitID).ToList();
            }

            // If the user is repeating the same pathway from the same unit, just go there
            if (cameFromUnitID.HasValue && unitIDList.Contains(cameFromUnitID.Value))
            {
                // A unit the user came from is returned only when it is among the candidates.
                return cameFromUnitID;
            }       
            else
            {
                // A single candidate is used only when no cameFromUnitID was given. A caller that
                // came from another unit is made to choose.
                if (unitIDList.Count() == 1)
                {
                    if (cameFromUnitID.HasValue)
                    {
                        // Do not return unit, as we want the user to manually select a unit
                        return null;
                    }
                    else
                    {
                        // There is only one possible unit for this pathway step
                        return unitIDList[0];
                    }
                }
                else
                {
                    // No pre-selection of unit is needed
                    return null;
                }
            }

        }

        /// <summary>
        /// Starts a new drop-in. A preselected unit goes straight to DropInPage. Otherwise the
        /// server's queue info is fetched and limited to open queues, then narrowed to the
        /// product's UnitIDList when that list has entries. No open queue shows an alert; one queue
        /// with no cameFromUnitID opens it directly; any other case shows SelectUnitPage.
        /// </summary>
        private static async Task OpenPathwayStepNewDropIn(INavigation nav, PathwayStep pathwayStep,
            PathwayProduct pathwayProduct, Pathway pathway, Issue issue, string header, OfferMiniViewModel offerMiniViewModel, int? cameFromUnitID)
        {
            // For drop-in products, GetPreSelectedUnitID only has candidates when UseUnitIDList is
            // set, because its settings-based branch applies to ProductType 1 alone.
            var preSelectedUnitID = GetPreSelectedUnitID(cameFromUnitID, pathwayProduct);

            // The view model starts with UnitID null; the unit is filled in by the callback below
            // once one is known. The header falls back to the offer's name when no header is
            // passed.
            var issueItemDropInViewModel = new IssueItemDropInViewModel
            {
                IssueID = issue?.IssueID,
                PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                OfferID = offerMiniViewModel?.OfferID,
                GivenOfferID = offerMiniViewModel?.GivenOfferID,
                BehaviourNodeID = pathwayStep.BehaviourNodeID ?? 0,
                UnitID = null,
                ProductID = pathwayProduct.ProductID,
                IssueHeader = header ?? offerMiniViewModel.OfferName,
                EventDate = DateTime.Now,
                Description = pathwayStep.Description,
                PositionInQueue = 0,
                TimeLeftInQueueMinutes = 0,
                DropInStatus = ""
            };

            // The callback is shared by the preselected path, the single-queue path and
            // SelectUnitPage. It is an async lambda typed as Action<int>, so callers cannot await
            // it; the push may finish after the caller has moved on.
            Action<int> actionWhenSelected = async (int selectedUnitID) =>
            {
                issueItemDropInViewModel.UnitID = selectedUnitID;
                // The last argument tells DropInPage whether the bottom page of this navigation
                // stack is an IssuePage.
                var dropInPage = new DropInPage(issueItemDropInViewModel, issue, nav.NavigationStack[0] is IssuePage);
               await nav.PushAsyncSingle( dropInPage);
            };

            // With a preselected unit, no queue info is requested, so an open queue at that unit
            // is not checked here.
            if (preSelectedUnitID.HasValue)
            {
                actionWhenSelected(preSelectedUnitID.Value);
                return;
            }

            var req = new GetDropInQueueInfoRequest();
            var resp = await ServiceClient.Post<GetDropInQueueInfoResponse, GetDropInQueueInfoRequest>("GetDropInQueueInfo", req);
            // A logged-out reply ends the flow here, before the general error check.
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                return;
            }
            List<int> unitIDList;
            // An empty or null product UnitIDList means any open queue counts.
            if (pathwayProduct.UnitIDList != null && pathwayProduct.UnitIDList.Any())
            {
                unitIDList = resp.DropInQueueInfoList.Where(m => m.IsOpen &&
                                pathwayProduct.UnitIDList.ToList().Exists(x => x == m.UnitID))
                                .Select(m => m.UnitID).ToList();
            }
            else
            {
                unitIDList = resp.DropInQueueInfoList.Where(m => m.IsOpen).Select(m => m.UnitID).ToList();
            }

            // The unit count decides the path. For example, open queues at units {4,9} with a
            // product list of {9} leave {9}. That one unit opens directly when cameFromUnitID is
            // null, and through SelectUnitPage otherwise.
            if (unitIDList.Count == 0)
            {
                await App.Current.MainPage.DisplayAlert("Inga drop-in köer tillgängliga", "Det finns tyvärr inga drop-in köer för dig att välja just nu.", "OK");
            }
            else if (unitIDList.Count == 1 && ! cameFromUnitID.HasValue)
            {
                actionWhenSelected(unitIDList.First());
            }
            else
            {
                var page = new SelectUnitPage(unitIDList, actionWhenSelected);
                await nav.PushAsyncSingle( page);
            }
        }

        /// <summary>
        /// Opens the booking flow. When no manager is passed in, one is built from the offer, step,
        /// issue and product, and its data load is started. The page that follows depends on
        /// whether the manager ends up with a UnitID.
        /// </summary>
        private static async Task OpenPathwayStepNewBooking(INavigation nav, PathwayStep pathwayStep,
            PathwayProduct pathwayProduct, Pathway pathway, Issue issue, string header, 
            OfferMiniViewModel offerMiniViewModel, int? cameFromUnitID, BookingManager bookingManager)
        {
            // A manager passed in is used as is, including its UnitID, so no new load is started
            // for it.
            if (bookingManager is null)
            {
                (bool hasFormAttachment, string patientReason) = 
                    BookingManager.CalculateHasFormAttachmentAndGetPatientReason(pathway, pathwayStep, issue);

                var preSelectedUnitID = GetPreSelectedUnitID(cameFromUnitID, pathwayProduct);

                // BookingInfo receives the preselected unit, or 0 when there is none. The
                // manager's own UnitID stays null in that case, and the page choice below depends
                // on that null.
                bookingManager = new BookingManager
                {
                    OfferMiniViewModel = offerMiniViewModel,
                    UnitID = preSelectedUnitID,
                    PathwayStep = pathwayStep,
                    HasFormAttachment = hasFormAttachment,
                    BookingInfo = new BookingInfo
                    {
                        OfferID = offerMiniViewModel?.OfferID,
                        GivenOfferID = offerMiniViewModel?.GivenOfferID,
                        UnitID = preSelectedUnitID.GetValueOrDefault(),
                        AgentID = App.Current.ResidentProfileLoggedIn.PersonalNumber,
                        IssueID = issue?.IssueID,
                        PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                        ProductID = pathwayProduct.ProductID,
                        Header = header,
                        PatientReason = patientReason,
                        UseUnitIDList = pathwayProduct.UseUnitIDList,
                        UnitIDList = pathwayProduct.UnitIDList
                    }
                };

                if (bookingManager.UnitID.HasValue)
                {
                    // Load receives the unit and today's date, converted to an int by
                    // JSONHelper.DateToInt. Its return value is not awaited or read here.
                    bookingManager.Load(bookingManager.UnitID, _WELVOTRO.MobileCommon.JSONHelper.DateToInt(DateTime.Now));
                }
                else
                {
                    // Without a unit, Load gets a null unit and an extra argument of 1.
                    bookingManager.Load(null, _WELVOTRO.MobileCommon.JSONHelper.DateToInt(DateTime.Now), 1);
                }
            }

            // A known unit skips unit selection and opens the time page from the current moment;
            // otherwise the unit page opens first.
            if (bookingManager.UnitID.HasValue)
            {
                await nav.PushAsyncSingle( new BookingCreateTimePage(bookingManager, DateTime.Now));
            }
            else
            {
                await nav.PushAsyncSingle( new BookingCreateUnitPage(bookingManager));
            }

        }

        /// <summary>
        /// Opens a new form. It narrows the unit list to a preselected unit when possible, builds a
        /// FormManager unless one is supplied, and rejects products whose unit list yields no
        /// units. It then fetches the form from the server and pushes the first question page.
        /// </summary>
        private static async Task OpenPathwayStepNewForm(  INavigation          nav, 
                                                            PathwayStep			pathwayStep,
							                                PathwayProduct	    pathwayProduct,
							                                Pathway             pathway,
							                                Issue				issue,
							                                string				header,
							                                OfferMiniViewModel	offerMiniViewModel,
                                                            Action<bool, object>changeBusyStateAction,
                                                            object              changeBusyStateActionArg,
                                                            FormManager		    formManager,
                                                            int?                cameFromUnitID)
        {
            // Busy is raised before any checks; each early return below that follows a shown
            // message lowers it again.
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

            // This starts as the product's own list. It is replaced only in the UseUnitIDList case
            // below, so otherwise FormInfo carries the product's list unchanged.
            List<int> unitIDList = pathwayProduct.UnitIDList;

            // If UseUnitIDList
            if (pathwayProduct.UseUnitIDList)
            {
                var preSelectedUnitID = GetPreSelectedUnitID(cameFromUnitID, pathwayProduct);
                if (preSelectedUnitID.HasValue)
                {
                    // For example, with UseUnitIDList set, candidates {5,8} and cameFromUnitID 8,
                    // the form is limited to unit 8. With candidates {5,8} and no cameFromUnitID,
                    // both units stay.
                    unitIDList = new List<int> { preSelectedUnitID.Value };
                }
            }

            // A supplied manager keeps its own FormInfo, so the narrowed list above only reaches
            // newly built managers.
            if (formManager == null)
            {
                formManager = new FormManager
                {
                    OfferMiniViewModel = offerMiniViewModel,
                    PathwayStep = pathwayStep,
                    FormInfo = new FormInfo
                    {
                        IssueID = issue?.IssueID,
                        PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                        ProductID = pathwayProduct.ProductID,
                        Header = header,
                        UseUnitIDList = pathwayProduct.UseUnitIDList,
                        UnitIDList = unitIDList,
                        CameFromUnitID = cameFromUnitID
                    }
                };
            }

            if (formManager.FormInfo.UseUnitIDList)
            {
                // The check reads the manager's FormInfo, so it also covers a supplied manager. It
                // stops when AppHelper.GetUnits returns no units for that list.
                if (AppHelper.GetUnits(formManager.FormInfo.UnitIDList?.ToList()).Count() == 0)
                {
                    await App.Current.MainPage.DisplayAlert("Det finns inga vårdenheter att skicka formuläret till. Kontakta support.", null, "OK");
                    changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                    return;
                }
            }

            // The form definition is requested before any page is pushed, so a failed request
            // leaves navigation untouched.
            var resp = await formManager.GetFormResponse();
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                return;
            }
            // The question page starts at index 0 with no second argument.
            await nav.PushAsync(new FormQuestionPage(formManager, 0, null));
            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }

        /// <summary>
        /// Opens a new lab order. It builds a LabOrderManager unless one is supplied and fetches
        /// the EP unit offers through it. When that reply passes the logged-out and error checks,
        /// it pushes LabOrderCreatePage.
        /// </summary>
        private static async Task OpenPathwayStepNewLabOrder( INavigation           nav,
                                                            PathwayStep			    pathwayStep,
                                                            PathwayProduct		    pathwayProduct,
                                                            Pathway                 pathway,
                                                            Issue				    issue,
                                                            string				    header,
                                                            OfferMiniViewModel	    offerMiniViewModel,
                                                            Action<bool, object>    changeBusyStateAction,
                                                            object                  changeBusyStateActionArg,
                                                            LabOrderManager		    manager)
        {
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

            // Only a new manager gets the issue, profile number, product and header; a supplied
            // manager is used with its existing LabOrderInfo.
            if (manager == null)
            {
                manager = new LabOrderManager
                {
                    OfferMiniViewModel = offerMiniViewModel,
                    PathwayStep = pathwayStep,
                    LabOrderInfo = new LabOrderInfo
                    {
                        IssueID = issue?.IssueID,
                        PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                        ProductID = pathwayProduct.ProductID,
                        Header = header
                    }
                };
            }

            var resp = await manager.GetEPUnitOffersResponse();
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                return;
            }

            await nav.PushAsyncSingle(new LabOrderCreatePage(manager));
            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }

        /// <summary>
        /// Opens a new contract. The contract data is fetched first. The contract page then opens
        /// at once for a preselected unit, or after a unit is chosen on SelectUnitPage. If the
        /// product lists no units, an alert is shown instead.
        /// </summary>
        private static async Task OpenPathwayStepNewContract(INavigation nav, PathwayStep pathwayStep,
            PathwayProduct pathwayProduct, Pathway pathway, Issue issue,
            OfferMiniViewModel offerMiniViewModel, int? cameFromUnitID, Action<bool, object> changeBusyStateAction,
                                                            object changeBusyStateActionArg, ContractManager contractManager)
        {
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);
            var preSelectedUnitID = GetPreSelectedUnitID(cameFromUnitID, pathwayProduct);

            // A fresh IssueItemContract is built on every call, even when a manager is supplied.
            // Its UnitID is the preselected unit or null until the callback sets it.
            var issueItemContract = new IssueItemContract
            {
                IssueID = issue?.IssueID,
                BehaviourNodeID = pathwayStep.BehaviourNodeID ?? 0,
                Description = pathwayStep.Description,
                UnitID = preSelectedUnitID,
                ProductID = pathwayProduct.ProductID,
                EventDate = DateTime.Now
            };

            if (contractManager == null)
            {
                contractManager = new ContractManager
                {
                    OfferMiniViewModel = offerMiniViewModel,
                    PathwayStep = pathwayStep,
                    ContractInfo = new ContractInfo
                    {
                        ProductID = pathwayProduct.ProductID
                    }
                };
            }


            // Shared by the preselected path and SelectUnitPage. It writes the chosen unit into
            // the contract item before the page is built from it.
            Action<int> actionWhenSelected = async (int selectedUnitID) =>
            {
                issueItemContract.UnitID = selectedUnitID;
                ContractPage contractPage = new ContractPage(issueItemContract, contractManager);
                await nav.PushAsyncSingle( contractPage);
            };

            // The contract response is requested before any unit question, so the user is not
            // asked for a unit when the request fails.
            var resp = await contractManager.GetContractResponse();
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                return;
            }

            if (preSelectedUnitID.HasValue)
            {
                // Busy is lowered right after the callback starts. The callback's push is not
                // awaited, so the contract page may still be appearing.
                actionWhenSelected(preSelectedUnitID.Value);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
            }
            else
            {
                // The selection list here is the product's UnitIDList whether or not UseUnitIDList
                // is set, while preselection above only considered that list when the flag is set.
                if (pathwayProduct.UnitIDList == null || pathwayProduct.UnitIDList.Count == 0)
                {
                    await App.Current.MainPage.DisplayAlert("Inga mottagande enheter", "Det finns tyvärr inga enheter som kan ta emot samtycket just nu.", "OK");
                    changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                }
                else
                {
                    // Busy is lowered once the selection page is pushed; the contract page itself
                    // opens later from the callback.
                    var page = new SelectUnitPage(pathwayProduct.UnitIDList, actionWhenSelected);
                    await nav.PushAsyncSingle( page);
                    changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                }
            }
        }

        /// <summary>
        /// Defers the choice to ProductSelectionPage, whose view model gets everything needed to
        /// continue, including nav and cameFromUnitID.
        /// </summary>
        private static Task OpenPathwayStepSelectProduct(INavigation nav, PathwayStep pathwayStep,
            Pathway pathway, Issue issue, string header, OfferMiniViewModel offerMiniViewModel, int? cameFromUnitID)
        {
            return nav.PushAsyncSingle( new ProductSelectionPage(new ProductSelectionViewModel( 
                        pathwayStep, pathway, issue, header, offerMiniViewModel, cameFromUnitID, nav)));
        }

        /// <summary>
        /// Opens the information page for a step. Issue and its list may be null. The existing
        /// information item is looked up by IssueItemID and passed on as null when none matches.
        /// </summary>
        private static async Task OpenPathwayStepInformation(INavigation nav, PathwayStep pathwayStep, Pathway pathway,
            Issue issue, OfferMiniViewModel offerMiniViewModel, Action<bool, object> changeBusyStateAction,
                                                            object changeBusyStateActionArg)
        {
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

            var issueItemInformation = issue?.IssueItemInformationList?.FirstOrDefault(x => x.IssueItemID == pathwayStep.IssueItemID);

            // Besides the offer, issue, item, profile number and step, the page is told whether
            // the navigation root is an IssuePage.
            var informationPage = new InformationPage(offerMiniViewModel, 
							issue, issueItemInformation, 
							App.Current.ResidentProfile.PersonalNumber, 
							pathwayStep, nav.NavigationStack[0] is IssuePage);

            await nav.PushAsyncSingle(informationPage);

            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }

        /// <summary>
        /// Existing bookings open directly from the issue item with no server call or busy
        /// handling.
        /// </summary>
        private static Task OpenPathwayStepExistingBooking(INavigation nav,
            IssueItemBooking issueItemBooking, Issue issue)
        {
            BookingPage bookingPage = new BookingPage(new BookingViewModel(issueItemBooking, issue));
            return nav.PushAsyncSingle( bookingPage);
        }

        /// <summary>
        /// The second page argument is always null here.
        /// </summary>
        private static Task OpenPathwayStepExistingInvitationLetter(INavigation nav, 
            IssueItemInvitationLetter issueItemInvitationLetter)
        {
            var page = new InvitationLetterPage(issueItemInvitationLetter, null);
            return nav.PushAsyncSingle( page);
        }

        /// <summary>
        /// Pushes a DropInPage for the existing item, passing whether the navigation root is an
        /// IssuePage, as the new drop-in flow does.
        /// </summary>
        private static Task OpenPathwayStepExistingDropIn(INavigation nav,
            IssueItemDropInViewModel issueItemDropInViewModel, Issue issue)
        {
            var page = new DropInPage(issueItemDropInViewModel, issue, nav.NavigationStack[0] is IssuePage);
            return nav.PushAsyncSingle( page);
        }

        /// <summary>
        /// Opens the chat of an existing conversation. The chat is requested from the server first;
        /// only after it succeeds is the view model taken from App.Current.IssueManager and
        /// ChatPage pushed.
        /// </summary>
        private static async Task OpenPathwayStepExistingConversation(INavigation nav, PathwayStep pathwayStep,
            Action<bool, object> changeBusyStateAction, object changeBusyStateActionArg)
        {
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

            var chatManager = new ChatManager(pathwayStep.IssueItemID);
            var resp = await chatManager.GetChatResponse();
            if (await ServiceClient.IsLoggedOut(resp))
                return;
            if (!ServiceClient.IsOk(resp))
            {
                await ServiceClient.HandleGeneralError(resp.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                return;
            }

            var chatViewModel = App.Current.IssueManager.GetChatViewModel(pathwayStep.IssueItemID);

            ChatPage chatPage = new ChatPage(chatViewModel);
            await nav.PushAsync( chatPage);
            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }

        /// <summary>
        /// Opens an existing form. When the form has a UnitID, the chat is fetched first and the
        /// form is later shown inside ChatPage with its manager; without a UnitID, only the form is
        /// fetched and FormPage opens.
        /// </summary>
        private static async Task OpenPathwayStepExistingForm(INavigation nav, 
                    PathwayStep pathwayStep, Issue issue, string header,
                    IssueItemForm issueItemForm,
                    OfferMiniViewModel offerMiniViewModel,
                    Action<bool, object> changeBusyStateAction, object changeBusyStateActionArg)
        {
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

            // This manager is always built here and carries the existing IssueItemForm and the
            // step's IssueItemID. It is not supplied by the caller, and no ProductID is set.
            var formManager = new FormManager
            {
                OfferMiniViewModel = offerMiniViewModel,
                PathwayStep = pathwayStep,
				FormInfo = new FormInfo
                {
                    IssueID = issue.IssueID,
                    PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
                    Header = header,
                    IssueItemID = pathwayStep.IssueItemID
                },
				IssueItemForm = issueItemForm
            };

			// Get chat (only if unitID exists)
			if (issueItemForm.UnitID.HasValue)
            {
                var chatManager = new ChatManager(pathwayStep.IssueItemID);
                var respChat = await chatManager.GetChatResponse();
                if (await ServiceClient.IsLoggedOut(respChat))
                    return;
                if (!ServiceClient.IsOk(respChat))
                {
                    await ServiceClient.HandleGeneralError(respChat.Result);
                    changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                    return;
                }
            }

			// The form data is loaded in both cases, and always after any chat request, so a chat
			// failure stops the flow before the form is requested.
			var respForm = await formManager.GetIssueItemFormResponse();
			if (await ServiceClient.IsLoggedOut(respForm))
				return;
			if (!ServiceClient.IsOk(respForm))
			{
                await ServiceClient.HandleGeneralError(respForm.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
				return;
			}

			// This repeats the UnitID test from above, so ChatPage only opens when the chat was
			// fetched.
			if (issueItemForm.UnitID.HasValue)
			{
				var chatViewModel = App.Current.IssueManager.GetChatViewModel(pathwayStep.IssueItemID);

				ChatPage chatP = new ChatPage(chatViewModel, formManager);
				await nav.PushAsync(chatP);
			}
			else
			{
				FormPage formPage = new FormPage(formManager);
				await nav.PushAsync(formPage);
			}
            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }

		/// <summary>
		/// Opens the existing EP item on LabOrderPage with both flags false, without a server call
		/// here.
		/// </summary>
		private static Task OpenPathwayStepExistingLabOrder(INavigation nav, IssueItemEP issueItemEP, Issue issue)
		{ 
			var labOrderPage = new LabOrderPage(issueItemEP, issue, false, false);
            return nav.PushAsyncSingle( labOrderPage);
        }

		/// <summary>
		/// NewPageAsync prepares the page before it is pushed, so the push waits for that work.
		/// </summary>
		private static async Task OpenPathwayStepExistingPregnancy(INavigation nav, IssueItemPregnancy issueItemPregnancy, Issue issue)
        {
			var pregnancyPage = await PregnancyPage.NewPageAsync(issueItemPregnancy);
			await nav.PushAsync(pregnancyPage);
		}

		/// <summary>
		/// Opens an existing contract. A new ContractManager is built from the item's ProductID,
		/// using 0 when it is null. Contract data is fetched, then ContractPage opens with the
		/// existing item, so no unit selection takes place.
		/// </summary>
		private static async Task OpenPathwayStepExistingContract(INavigation nav, PathwayStep pathwayStep, Issue issue,
			IssueItemContract issueItemContract, OfferMiniViewModel offerMiniViewModel, 
            Action<bool, object> changeBusyStateAction, object changeBusyStateActionArg)
		{
            changeBusyStateAction?.Invoke(true, changeBusyStateActionArg);

			var contractManager = new ContractManager
			{
				OfferMiniViewModel = offerMiniViewModel,
				PathwayStep = pathwayStep,
				ContractInfo = new ContractInfo
				{
					ProductID = issueItemContract.ProductID.GetValueOrDefault()
				}
			};

			var resp = await contractManager.GetContractResponse();
			if (await ServiceClient.IsLoggedOut(resp))
				return;
			if (!ServiceClient.IsOk(resp))
			{
				await ServiceClient.HandleGeneralError(resp.Result);
                changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
                return;
			}

			await nav.PushAsync(new ContractPage(issueItemContract, contractManager));
            changeBusyStateAction?.Invoke(false, changeBusyStateActionArg);
        }
    }
}
