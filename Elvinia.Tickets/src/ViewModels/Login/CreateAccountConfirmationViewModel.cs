/*
 * Runs the last step of sign-up: every legal document entry must be checked before FinishCommand
 * is enabled, and each document can be opened from a list that is fetched once and then kept.
 * CreateAccount signs up the User received in Init and brings the device push setting in line with
 * the user's choice. When that User has an Apple user id, it then signs in directly; otherwise it
 * moves on to the account-created page. LoginWithApple runs Apple sign-in from this page and can
 * register an unknown Apple account on the spot by building a User and reusing CreateAccount.
 * _isAppleLoginCompleted tells it whether CreateAccount already finished the login, and IsBusy and
 * the loading dialog are shared by these flows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Elvinia.Tickets.Data.Exceptions;
using Elvinia.Tickets.Data.Models;
using Elvinia.Tickets.Data.Services;
using Elvinia.Tickets.Helpers;
using Elvinia.Tickets.Models;
using Elvinia.Tickets.Resources;
using Elvinia.Tickets.Services;
using Elvinia.Tickets.ViewModels.Common;
using Xamarin.Forms;

namespace Elvinia.Tickets.ViewModels.Login
{
    public class CreateAccountConfirmationViewModel : ViewModelBase
    {
        protected readonly IAccountService AccountService;
        protected readonly IPushNotificationService PushNotificationService;
        protected readonly IDocumentService DocumentService;
        protected readonly Data.Services.IElviniaDataService DataService;
        protected readonly ISnackbarService SnackbarService;
        protected readonly IAppleSignInService AppleSignInService;
        protected readonly Data.Services.IElviniaApiService ApiService;

        /// <summary>
        /// Filled on the first request to open a document; while it is null or empty, each open
        /// request fetches the list again.
        /// </summary>
        private List<Document> _legalInfoDocumentsCollection;
        private bool _isForAppleSignIn;
        /// <summary>
        /// Set by CreateAccount once its Apple branch has signed in, so LoginWithApple, which
        /// awaits CreateAccount, does not sign in a second time.
        /// </summary>
        private bool _isAppleLoginCompleted;

        protected User User { get; set; }

        public List<LegalDocumentViewModel> LegalDocumentsCollection { get; }
        
        public bool IsForAppleSignIn
        {
            get => _isForAppleSignIn;
            set => SetProperty(ref _isForAppleSignIn, value);
        }

        public ActionCommand FinishCommand { get; }

        /// <summary>
        /// True only when every entry is checked; with the single Terms of Use entry, that one box
        /// decides. A null list gives null, and the comparison with true turns it into false.
        /// </summary>
        private bool CanCreateAccount => LegalDocumentsCollection?.All(it => it.IsChecked) == true;

        public CreateAccountConfirmationViewModel(IAccountService accountService, IPushNotificationService notificationService, IDocumentService documentService,
            IElviniaDataService dataService, IAppleSignInService appleSignInService, IElviniaApiService apiService, ISnackbarService snackbarService)
        {
            PushNotificationService = notificationService;
            AccountService = accountService;
            DocumentService = documentService;
            DataService = dataService;
            SnackbarService = snackbarService;
            AppleSignInService = appleSignInService;
            ApiService = apiService;
            // One command is shared by all legal document entries; it receives the document type
            // to open.
            var openLegalDocumentCommand = new ActionCommand<DocumentType>(ShowLegalInfoDocument);

            LegalDocumentsCollection = new List<LegalDocumentViewModel>
            {
                new LegalDocumentViewModel(StringResources.TermsOfUse, DocumentType.TermsOfUse, openLegalDocumentCommand, () =>
                {
                    // Re-evaluates FinishCommand whenever a checkbox changes. The lambda reads
                    // FinishCommand when it runs, so it sees the command assigned below.
                    FinishCommand.NotifyCanExecuteChanged();
                }),
            };

            // Enabled only when all documents are checked and nothing is running; UpdateBusyState
            // raises the change so the IsBusy part is re-read.
            FinishCommand = new ActionCommand(CreateAccount, () => CanCreateAccount && !IsBusy);
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            // initData must be the User built on the earlier sign-up pages; a value of another
            // type makes this cast throw.
            User = (User) initData;
            // A non-empty AppleUserId marks the Apple flow, which CreateAccount also checks when
            // it decides how to finish.
            IsForAppleSignIn = !string.IsNullOrEmpty(User.AppleUserId);
        }

        protected override void UpdateBusyState(bool isBusy)
        {
            base.UpdateBusyState(isBusy);
            // Keeps FinishCommand's enabled state in step with IsBusy, which its can-execute check
            // reads.
            FinishCommand.NotifyCanExecuteChanged();
        }

        private async Task ShowLegalInfoDocument(DocumentType docType)
        {
            // Computed before the fetch, so it still records afterwards whether this call already
            // showed the loading dialog.
            var isEmptyDocumentsCollection = _legalInfoDocumentsCollection == null || _legalInfoDocumentsCollection.Count == 0;

            if (isEmptyDocumentsCollection)
            {
                DialogsService.ShowLoading();
                try
                {
                    _legalInfoDocumentsCollection = await DataService.FetchLegalInfoDocuments();
                }
                catch (ApiException e)
                {
                    // On a failed fetch nothing is opened and the cache stays empty, so the next
                    // tap tries the fetch again.
                    HandleApiException(e, ErrorViewType.Alert);
                    return;
                }
            }

            // A type with no matching document gives a null doc, and the path passed on is then
            // null.
            var doc = _legalInfoDocumentsCollection.FirstOrDefault(it => it.DocumentType == docType);
            // After a fetch, the loading dialog is already up, so showLoading is false. With a
            // cached list, isEmpty is false, so OpenDocument shows the dialog itself.
            await OpenDocument(doc?.FileName, !isEmptyDocumentsCollection);
        }

        private async Task OpenDocument(string path, bool showLoading)
        {
            if (showLoading)
                DialogsService.ShowLoading();

            try
            {
                // Only WebException and FileNotFoundException are handled here; any other
                // exception reaches the caller.
                await DocumentService.DownloadFileAndOpen(path);
            }
            catch (WebException)
            {
                ShowErrorSnackbar(StringResources.DownloadFileError);
            }
            catch (System.IO.FileNotFoundException)
            {
                ShowErrorSnackbar(StringResources.OpenFileError);
            }

            // Reached after success and after either handled error.
            DialogsService.HideLoading();
        }

        private void ShowErrorSnackbar(string message)
        {
            // Hides the loading dialog before showing the red error snackbar.
            DialogsService.HideLoading();
            SnackbarService.ShowSnackbar(message, App.MainRedColor);
        }

        private async Task CreateAccount()
        {
            // Stops a second run while sign-up is still in progress.
            if (IsBusy)
                return;

            UpdateBusyState(true);
            DialogsService.ShowLoading();

            try
            {
                // Any exception ends the flow with an alert and releases the busy state; no push,
                // sign-in or navigation step runs.
                await AccountService.SignUp(User);
            }
            catch (Exception e)
            {
                HandleApiException(e, ErrorViewType.Alert);
                UpdateBusyState(false);
                return;
            }

            // The push service is only called when the user's choice differs from its current
            // state. A failure here is shown as a toast.
            if (User.IsPushNotificationAllowed != PushNotificationService.IsEnabled)
            {
                try
                {
                    await PushNotificationService.ChangeIsEnabled(User.IsPushNotificationAllowed);
                }
                catch (Exception e)
                {
                    // the account is created now, so this error does not stop the flow
                    HandleApiException(e, ErrorViewType.Toast);
                }
            }

            // Apple flow: the new account is signed in at once with the Apple id and email,
            // instead of showing the account-created page.
            if (!string.IsNullOrEmpty(User.AppleUserId))
            {
                var response = await ApiService.SignInWithApple(User.AppleUserId, User.Email);
                // With no response or no token, loading and busy state are released and
                // _isAppleLoginCompleted stays false, so LoginWithApple tries the sign-in once
                // more.
                if (response?.Token != null)
                {
                    await AccountService.SignIn(response);
                    DialogsService.HideLoading();
                    // Set before CompleteLogin so the awaiting LoginWithApple returns right after
                    // this method does.
                    _isAppleLoginCompleted = true;
                    await CompleteLogin(User.Email);
                    return;
                }
                DialogsService.HideLoading();
                UpdateBusyState(false);
            }
            else
            {
                // Non-Apple flow: the account-created page is pushed first, then loading and busy
                // state are released.
                await CoreMethods.PushPageModel<AccountCreatedViewModel>(true);
                DialogsService.HideLoading();
                UpdateBusyState(false);
            }
        }

        public async Task LoginWithApple()
        {
            // A null account takes the else branch, which alerts that the Apple sign-in was
            // cancelled.
            var account = await AppleSignInService.SignInAsync();
            if (account != null)
            {
                DialogsService.ShowLoading(null, MaskType.Black);

                try
                {
                    var response = await ApiService.SignInWithApple(account.UserId, account.Email);
                    // A token means the Apple id already belongs to an account, so the user is
                    // signed in directly without registering.
                    if (response?.Token != null)
                    {
                        await AccountService.SignIn(response);
                        DialogsService.HideLoading();
                        await CompleteLogin(account.Email);
                        return;
                    }
                    else
                    {
                        DialogsService.HideLoading();

                        var dialogConfig = new ConfirmConfig()
                        {
                            Title = StringResources.SocialNetworkLogin_NotRegisteredYetTitle,
                            Message = StringResources.AppleSignIn_NotRegisteredYet,
                            OkText = StringResources.Common_Yes,
                            CancelText = StringResources.Cancel,
                        };

                        // Registration only starts after the user confirms; on cancel the method
                        // ends with the user signed out.
                        if (await DialogsService.ConfirmAsync(dialogConfig))
                        {
                            // The Apple account data carries no password, so a generated one fills
                            // the User's Password.
                            var password = Password.Generate(12, 4);
                            var user = new User()
                            {
                                FirstName = account.FirstName,
                                LastName = account.LastName,
                                Email = account.Email,
                                IsPushNotificationAllowed = true,
                                IsConnectedToApple = true,
                                Opera = false,
                                SendNewsletter = false,
                                FamilyClubAndChildrenActions = false,
                                Password = password,
                                AppleUserId = account.UserId,
                            };

                            // Replaces User so CreateAccount signs up this Apple-based user; the
                            // set AppleUserId sends CreateAccount down its Apple branch.
                            User = user;
                            await CreateAccount();
                            // CreateAccount already signed in and completed the login, so nothing
                            // is left to do.
                            if (_isAppleLoginCompleted)
                                return;

                            // Reached when CreateAccount's own sign-in got no token or its sign-up
                            // failed, and retries the sign-in once.
                            response = await ApiService.SignInWithApple(account.UserId, account.Email);
                            if (response?.Token != null)
                            {
                                await AccountService.SignIn(response);
                                DialogsService.HideLoading();
                                await CompleteLogin(account.Email);
                                return;

                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any exception in this flow ends here, including one from the sign-in call
                    // inside CreateAccount. The loading dialog is hidden and a fixed alert is
                    // shown.
                    Console.WriteLine(e.Message);
                    DialogsService.HideLoading();
                    await DialogsService.AlertAsync("Bitte löschen Sie die Elvinia App aus den Apple Sign In Apps und versuchen Sie die Anmeldung erneut.", "Apple Sign In fehlgeschlagen");
                    return;
                }
                
            }
            else
            {
                await DialogsService.AlertAsync("Apple SignIn abgebrochen", StringResources.Common_ErrorTitle);
            }
        }

        private async Task CompleteLogin(string email)
        {
            // Logs the login event, closes the page, shows the success snackbar with the email and
            // then initializes push notifications, in that order.
            AnalyticsService.FirebaseAnalytics.LogUserIsLoggedInEvent(false);
            await CoreMethods.PopPageModel(true, true);
            SnackbarService.ShowSnackbar(string.Format(StringResources.Login_SuccessMessage, email), Color.White);
            await PushNotificationService.Initialize(true);
        }
    }
}
