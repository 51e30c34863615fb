/*
 * Shows one picture-upload question as a tappable frame. A tap opens an action sheet that can take
 * a photo, pick one from the library or delete the current one. A chosen photo is shown in
 * imageView and posted to the service's "AddFile" endpoint, and the returned FileGUID is kept as
 * the answer. When the constructor gets an existing GUID, the picture is fetched from "GetFile"
 * instead. The optional callback fires after a successful upload or download, or after the user
 * deletes the picture, and the host page calls CanLeavePage or CanGoNext before navigating.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using _WELVOTRO.MobileCommon;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace App2.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FormQuestionPictureUploadItem : ContentView
	{
		/// <summary>
		/// Null means the question has no stored picture. It is set by the constructor or a
		/// successful upload and cleared by DeletePhoto.
		/// </summary>
		public string FileGUID { get; private set; }

		/// <summary>
		/// Called from IndicateDoneUpload and from a user-chosen delete, but not when DeletePhoto
		/// clears the view after a failure.
		/// </summary>
		private Action _actionWhenComplete;
		private bool _isActive;
		/// <summary>
		/// Every assignment recolors the frame and label through UpdateColor, so the setter touches
		/// XAML elements.
		/// </summary>
		public bool IsActive 
		{
			get
			{
				return _isActive;
			}
			set
			{
				_isActive = value;
				UpdateColor(_isActive);
			}
		}

		/// <summary>
		/// Set only inside the tap command. A second tap during a running action sheet, capture or
		/// upload is ignored.
		/// </summary>
		private bool _isProcessing = false;

		public int QuestionItemID;
		public FormQuestionPictureUploadItem(int questionItemID, string description, string fileGUID, Action actionWhenComplete = null, bool isActive = true)
		{
			InitializeComponent();

			_actionWhenComplete = actionWhenComplete;
			// Must come after InitializeComponent, because UpdateColor uses frame and
			// uploadTextLabel.
			IsActive = isActive;
			if (!string.IsNullOrWhiteSpace(fileGUID))
			{
				FileGUID = fileGUID;
				// The async void download is not awaited, so the constructor finishes while the
				// picture is still loading.
				ImageDownloaderAlreadyAnswered(fileGUID);
			}
			QuestionItemID = questionItemID;
			label.Text = description;
			label.IsVisible = !string.IsNullOrWhiteSpace(description);

			var formattedString = new FormattedString();
			formattedString.Spans.Add(new Span() { Text = "\uF030", FontFamily = "FASolid", FontSize = 30 });
			formattedString.Spans.Add(new Span() { Text = $"{Environment.NewLine}Ladda{Environment.NewLine} upp bild", FontSize = 12 });
			uploadTextLabel.FormattedText = formattedString;

			//Accessibility
			AutomationProperties.SetIsInAccessibleTree(frame, true);
			AutomationProperties.SetName(frame, description);
			AutomationProperties.SetHelpText(frame, $"Klicka för att ladda upp bild");
			frame.GestureRecognizers.Add(new TapGestureRecognizer()
			{
				Command = new Command(async () =>
				{
					if (!IsActive || _isProcessing)
						return;

					_isProcessing = true;
					try
					{
						// A null destructive button leaves the delete choice out of the action
						// sheet when no image is loaded.
						string deleteTiteString = null;
						if (imageView.ImageIsLoaded)
						{
							deleteTiteString = "Ta bort bild";
						}

						var action = await Application.Current.MainPage.DisplayActionSheet("Ladda upp bild", "Avbryt", deleteTiteString, "Starta kamera", "Välj från bibliotek");
						// Cases match the displayed button texts, so they must stay identical to
						// the strings above. Cancel or any other result does nothing.
						switch (action)
						{
							case "Starta kamera":
								var result1 = await AppHelper.AskForCameraPermissions();
								if (result1)
								{
									await TakePhoto();
								}
								break;

							case "Välj från bibliotek":
								// The library path asks the same camera-permission helper as the
								// camera path.
								var result2 = await AppHelper.AskForCameraPermissions();
								if (result2)
								{
									await PickPhoto();
								}
								break;

							case "Ta bort bild":
								// Passes true so the host is told that the answer was removed.
								DeletePhoto(true);
								break;
						}
					}
					catch (Exception)
					{
						await Application.Current.MainPage.DisplayAlert("Fel", "Ett internt fel uppstod. Försök igen.", "OK");
					}
					finally
					{
						// This reset runs after the chosen action has finished or failed,
						// including the whole upload.
						_isProcessing = false;
					}
				})
			});
		}

		/// <summary>
		/// Returns the view to its empty upload state. Failure paths call it with the default
		/// false, so no callback runs.
		/// </summary>
		private void DeletePhoto(bool runActionWhenComplete = false)
		{
			imageView.IsVisible = false;
			imageView.Clear();
			FileGUID = null;

			uploadTextLabel.IsVisible = true;
			AutomationProperties.SetHelpText(frame, $"Klicka för att ladda upp bild");

			if (runActionWhenComplete)
			{
				_actionWhenComplete?.Invoke();
			}
		}

		/// <summary>
		/// DisplayAlert is not awaited, so false is returned at once while the alert is still
		/// showing.
		/// </summary>
		public bool CanLeavePage()
		{
			if (imageView.UpLoadingInProgress)
			{
				Application.Current.MainPage.DisplayAlert("Uppladdning pågår", "Försök igen när uppladdningen är klar.", "OK");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Succeeds only when no upload is running and a FileGUID has been stored.
		/// </summary>
		public bool CanGoNext()
		{
			if (!CanLeavePage())
				return false;

			if (FileGUID == null)
			{
				Application.Current.MainPage.DisplayAlert("Bild saknas", "Klicka på ikonerna för att välja bild", "OK");
				return false;
			}

			return true;
		}

		/// <summary>
		/// For example, a setting of "80" gives 80, while "150" or "abc" gives 92. A missing key
		/// falls back to "92", which also gives 92.
		/// </summary>
		int CompressionQualitySetting()
		{
			var qualityBase = 92;
			var setting = AppHelper.ValueForKey(App.Current.Settings.SettingList, "QUESTIONIMAGEQUALITY", qualityBase.ToString());
			var qualityCalculated = 0;
			if (int.TryParse(setting, out qualityCalculated))
			{
				if (qualityCalculated <= 100 && qualityCalculated >= 0)
				{
					return qualityCalculated;
				}
			} 

			return qualityBase;
		}

		/// <summary>
		/// The empty default fails TryParse and gives null, as does "0" or a negative value. "1024"
		/// gives 1024.
		/// </summary>
		int? MaxWidthHeightSetting()
		{
			var setting = AppHelper.ValueForKey(App.Current.Settings.SettingList, "QUESTIONIMAGEMAXHEIGHTWIDTH", "");
			var maxWidthHeightCalculated = 0;
			if (int.TryParse(setting, out maxWidthHeightCalculated))
			{
				if (maxWidthHeightCalculated > 0)
				{
					return maxWidthHeightCalculated;
				}
			}

			return null;
		}

		async Task PickPhoto()
		{
			var isSupported = await AppHelper.IsPickPhotoSupported();
			if (!isSupported)
				return;

			var mediaOption = new PickMediaOptions()
			{
				CompressionQuality = CompressionQualitySetting()
			};
			var maxWidthHeightSetting = MaxWidthHeightSetting();
			// PhotoSize.Custom is set together with MaxWidthHeight, so the limit is applied only
			// when a size is configured.
			if (maxWidthHeightSetting.HasValue)
			{
				mediaOption.MaxWidthHeight = maxWidthHeightSetting.Value;
				mediaOption.PhotoSize = PhotoSize.Custom;
			}
			var photo = await CrossMedia.Current.PickPhotoAsync(mediaOption);
			await SelectedPhoto(photo);
		}

		async Task TakePhoto()
		{
			var isSupported = await AppHelper.IsTakePhotoSupported();
			if (!isSupported)
				return;

			var mediaOption = new StoreCameraMediaOptions()
			{
				CompressionQuality = CompressionQualitySetting(),
				SaveToAlbum = false
			};
			var maxWidthHeightSetting = MaxWidthHeightSetting();
			if (maxWidthHeightSetting.HasValue)
			{
				mediaOption.MaxWidthHeight = maxWidthHeightSetting.Value;
				mediaOption.PhotoSize = PhotoSize.Custom;
			}

			MediaFile photo = null;
			try
			{
				// Capture exceptions become an alert here. A null result is ignored by
				// SelectedPhoto.
				photo = await CrossMedia.Current.TakePhotoAsync(mediaOption);
			}
			catch
			{
				await App.Current.MainPage.DisplayAlert("Fel", $"Fotot kunde inte hittas. Försök igen.", "OK");
				return;
			}
			await SelectedPhoto(photo);
		}

		private async Task SelectedPhoto(MediaFile photo)
		{
			if (photo == null)
				return;

			// The photo is shown locally before the upload starts, and the upload's progress
			// callback drives IndicateProgressUpload.
			IndicateStartUpload();
			imageView.IsVisible = true;
			await imageView.Load(photo);

			string url = App.Current.ServiceURL + "AddFile";
			try
			{
				var httpClient = new HttpClient();
				var resp = await httpClient.PostProgressableStreamAsync<AddFileResponse>(url, photo.GetStreamWithImageRotatedForExternalStorage(), null, IndicateProgressUpload);
				// When the response shows the user is logged out, the method returns without
				// changing the view or FileGUID.
				if (await ServiceClient.IsLoggedOut(resp))
					return;

				if (!ServiceClient.IsOk(resp))
				{
					DeletePhoto();
					await Application.Current.MainPage.DisplayAlert("Fel", "Ett fel uppstod vid uppladdning. Försök igen.", "OK");

					return;
				}

				// FileGUID is stored only after IsOk, so CanGoNext keeps failing until the server
				// has accepted the file.
				FileGUID = resp.FileGUID;
				await IndicateDoneUpload();
			}
			catch (Exception)
			{
				DeletePhoto();
				await Application.Current.MainPage.DisplayAlert("Fel", "Ett internt fel uppstod vid uppladdning. Försök igen.", "OK");
			}
		}

		/// <summary>
		/// Exceptions are caught so they cannot escape this async void method, and any failure
		/// leaves the view empty. A null or zero-length stream is handled the same way.
		/// </summary>
		public async void ImageDownloaderAlreadyAnswered(string fileGUID)
		{
			try
			{
				IndicateStartUpload();
				imageView.IsVisible = true;

				var httpClient = new HttpClient();
				var url = App.Current.ServiceURL + "GetFile?fileGUID=" + fileGUID;
				var fileStream = await httpClient.GetFileStreamAsync(url);

				if (fileStream == null || fileStream.Length == 0)
				{
					DeletePhoto();
					return;
				}

				await imageView.Load(fileStream);

				await IndicateDoneUpload();
			}
			catch (Exception)
			{
				DeletePhoto();
			}
		}

		private void IndicateStartUpload()
		{
			uploadTextLabel.IsVisible = false;
			imageView.IndicateStartUpload();
			AutomationProperties.SetHelpText(frame, $"Uppladdning pågår...");
		}

		/// <summary>
		/// Receives the percentage from the upload's progress reporting and mirrors it in the
		/// accessibility help text.
		/// </summary>
		private void IndicateProgressUpload(int percent)
		{
			imageView.IndicateProgressUpload(percent);
			AutomationProperties.SetHelpText(frame, $"Uppladdning pågår, {percent} procent klart");
		}

		/// <summary>
		/// Awaits imageView's own completion display before updating the help text and notifying
		/// the host.
		/// </summary>
		private async Task IndicateDoneUpload()
		{
			await imageView.IndicateDoneUpload();
			AutomationProperties.SetHelpText(frame, $"Klicka för att ändra bild");
			_actionWhenComplete?.Invoke();
		}

		private void UpdateColor(bool isActive)
		{
			// Both resource keys must exist in the application resources, or the cast fails.
			var color = (Color)Application.Current.Resources[isActive ? "Primary" : "PrimaryDisabled"];
			frame.BorderColor = color;
			uploadTextLabel.TextColor = color;
		}
	}
}
