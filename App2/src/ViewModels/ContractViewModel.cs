/*
 * Backs a contract-signing page for one contract issue item: the product contract's header, text
 * and hash come from the contract manager, and the signed state and signer text come from the
 * issue item. The signing flow sets State, and its setter tells bindings to re-read every property
 * derived from it. Once signing is done, Signature and CertificateStatus are assigned and
 * GetSaveIssueItemContractRequest packs them into the save request. The save GUID is made once per
 * instance, so every request built from the same view model carries the same value.
 */
using System;
using System.Data.Common;
using System.Linq;
using System.Net.Sockets;
using App2.Managers;
using MvvmHelpers;
using Newtonsoft.Json;
using Xamarin.Forms;
using _WELVOTRO.MobileCommon;

namespace App2.ViewModels
{
	public class ContractViewModel : BaseViewModel
	{
		/// <summary>
		/// Only GetSaveIssueItemContractRequest reads these two, so whatever they hold at that call
		/// is what gets sent.
		/// </summary>
		public string Signature { get; set; }
		public string CertificateStatus { get; set; }

		IssueItemContract _issueItemContract;
		ContractManager _contractManager;

		State _state; // State of signing process
		/// <summary>
		/// Starts as null and stays null if generation throws in the constructor.
		/// </summary>
		Guid? _saveGUID = null; 

		public ContractViewModel(IssueItemContract issueItemContract, ContractManager contractManager)
		{
			_issueItemContract = issueItemContract;
			_contractManager = contractManager;

			try
			{
				_saveGUID = Guid.NewGuid();
			}
			catch (Exception ex)
			{
				// The failure is shown only against a test server; elsewhere the view model
				// silently continues with a null GUID.
				if (App.Current.IsTestServer())
				{
					string msg = "Kunde ej generera GUID på denna enhet, fortsätter med null - " + ex.Message;
					Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Fel vid generering av GUID", msg, "OK");
				}
			}
		}

		/// <summary>
		/// The setter does not compare old and new values; each assignment notifies the five
		/// properties computed from _state.
		/// </summary>
		public State State {
			get => _state;
			set {
				_state = value;
				OnPropertyChanged("IsSigning");
				OnPropertyChanged("SignButtonIsVisible");
				OnPropertyChanged("SignCancelButtonIsVisible");
				OnPropertyChanged("SigningInfoText");
				OnPropertyChanged("CanCancel");
			}
		}

		public bool IsSigning => _state != State.None;

		/// <summary>
		/// Cancel stays available in every state except SigningValidateSignature, including None.
		/// </summary>
		public bool CanCancel => _state != State.SigningValidateSignature;

		/// <summary>
		/// While unsigned, exactly one of the sign and cancel buttons is visible; once signed, both
		/// are hidden.
		/// </summary>
		public bool SignButtonIsVisible => !HasBeenSigned && !IsSigning;

		public bool SignCancelButtonIsVisible => !HasBeenSigned && IsSigning;

		public bool HasBeenSigned
		{
			get
			{
				// Signed status comes only from the issue item having a non-blank IssueItemID, not
				// from State.
				return !String.IsNullOrWhiteSpace(_issueItemContract.IssueItemID);
			}
		}

		public Color HasBeenSignedTextColor
		{
			get
			{
				Color retColor = HasBeenSigned
								   ? (Color)App.Current.Resources["DarkTextColor"] :
									 (Color)App.Current.Resources["LightTextColor"];
				return retColor;
			}
		}

		public string Header
		{
			get
			{
				return _contractManager.ProductContract.Header;
			}
		}

		public string ContractText
		{
			get
			{
				return _contractManager.ProductContract.ContractText;
			}
		}
        
		public string Hash
		{
			get
			{
				return _contractManager.ProductContract.Hash;
			}
		}

		public string HasBeenSignedText
		{
			get
			{
				if (HasBeenSigned)
				{
					// A null timestamp formats as DateTime.MinValue, that is 0001-01-01 00:00.
					string date = _issueItemContract.SignedByResidentTimestamp.GetValueOrDefault().ToString("yyyy-MM-dd HH:mm");
					// Expects a login method whose session type matches the one stored on the
					// contract; First throws InvalidOperationException when there is none.
					string signSource = App.Current.AuthenticationServiceManager.LoginMethodList.First(x => x.LoginSessionType == _issueItemContract.SigningSessionType).Name;
					string identity;

					// If another resident profile created the contract, that profile's name is
					// shown with an agent suffix; otherwise the logged-in resident's own name is
					// used.
					if (_issueItemContract.CreatedByAgentResidentProfileID != null &&
						_issueItemContract.CreatedByAgentResidentProfileID != App.Current.ResidentProfile.ResidentProfileID)
					{
						identity = _issueItemContract.CreatedByAgentResidentProfileName + " (ombud)";
					}
					else
						identity = App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName;

					return "Signerad med " + signSource + "\n" + date + "\nav " + identity;
				}
				return "Ej signerad";
			}
		}

		public string PatientUser
		{
			get
			{
				return App.Current.ResidentProfile.FirstName + " " + App.Current.ResidentProfile.LastName;
			}
		}

		public string SignButtonText
		{
			get
			{
				return "Signera samtycke" + (App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice ? "\n(på annan enhet)" : "");
			}
		}

		public string SignButtonImage
		{
			get
			{
				return App.Current.AuthenticationServiceManager.SelectedLoginMethod.ButtonImageSource;
			}
		}

		public string SigningInfoText
		{
			get
			{
				string retStr = "";

				// Only the three signing states produce text; None gives an empty string.
				if (State == State.SigningLaunchBankApp)
				{
					if (App.Current.AuthenticationServiceManager.SelectedLoginMethod.IsOtherDevice)
					{
						if (App.Current.AuthenticationServiceManager.SelectedLoginMethod.LoginSessionType == LoginSessionType.BankID)
							retStr = "Starta BankID på fil på din andra enhet och signera...";
						else
							retStr = "Starta " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på din andra enhet och signera...";
					}
					else
					{
						retStr = "Startar " + App.Current.AuthenticationServiceManager.SelectedLoginMethod.Name + " på denna enhet...";
					}
				}
				else if (State == State.SigningFetchSignature)
				{
					retStr = "Hämtar signatur...";
				}
				else if (State == State.SigningValidateSignature)
				{
					retStr = "Kontrollerar signaturen...";
				}

				return retStr;
			}
		}

		public int? UnitID { get => _issueItemContract.UnitID; }

		public bool HasUnit => UnitID != null;

		public string UnitName
		{
			get
			{
				// When UnitID is set, the name is looked up in the app's unit list by UnitID.
				if (UnitID != null)
				{
					string unitName = App.Current.UnitList.Where(m => m.UnitID == _issueItemContract.UnitID).FirstOrDefault().UnitName;
					return unitName;
				}
				return "";
			}
		}

		public int? IssueID { get; internal set; }
		public string IssueItemID { get; internal set; }
		/// <summary>
		/// Keeps at least 10 units of bottom space while unsigned, for example 34 when the safe
		/// padding is 34 and 10 when it is 0; a signed contract gets none.
		/// </summary>
		public double VerticalBottomSpace => !HasBeenSigned ? Math.Max(App.Current.SafeBottomPadding, 10) : 0;

		public SaveIssueItemContractRequest GetSaveIssueItemContractRequest()
		{
			// Overwrites the contract's signed timestamp with the current local time on every
			// call, and that same contract object goes into the request.
			_issueItemContract.SignedByResidentTimestamp = DateTime.Now;

			// The offer fields are null when the manager has no OfferMiniViewModel.
			SaveIssueItemContractRequest request = new SaveIssueItemContractRequest
			{
				IssueHeader = _contractManager.OfferMiniViewModel?.OfferName,
				OfferID = _contractManager.OfferMiniViewModel?.OfferID,
				GivenOfferID = _contractManager.OfferMiniViewModel?.GivenOfferID,
				PersonalNumber = App.Current.ResidentProfile.PersonalNumber,
				IssueItemContract = _issueItemContract,
				Signature = Signature,
				CertificateStatus = CertificateStatus,
				SaveGUID = _saveGUID
			};
			return request;
		}
    }
}
