/*
 * Drives a document preview window from the state of an IDocumentCentreSource. The Refresh command
 * runs LoadAsync, which loads the source, renders page images for the selected copy label and,
 * when the window was opened to print, prints once. Print, PDF export and email each render fresh
 * output from the source with the current copy label instead of reusing the preview images. IsBusy
 * and Pages are the shared state that enable or disable the commands, and failures are shown
 * through ErrorMessage rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading.Tasks;
using MiriBex.Application.Documents;
using MiriBex.Application.Email;
using MiriBex.Desktop.Services;

namespace MiriBex.Desktop.ViewModels
{
    /// <summary>
    /// Coordinates the Document Centre: loading the rendered pages, previewing (zoom and multi-page), printing,
    /// exporting to PDF, and emailing. Entity-agnostic: every document is supplied through
    /// <see cref="IDocumentCentreSource"/>.
    /// </summary>
    public class DocumentCentreViewModel : ObservableObject
    {
        private readonly IDocumentCentreSource _source;
        private readonly IDialogService _dialogService;
        private readonly IPrintService _printService;
        private readonly IInvoiceEmailService _emailService;
        /// <summary>
        /// Decides whether LoadAsync should print straight away; _hasRunInitialAction makes sure
        /// that happens at most once, even after Refresh reloads the document.
        /// </summary>
        private readonly DocumentCentreInitialAction _initialAction;
        private bool _hasRunInitialAction;

        public DocumentCentreViewModel(
            IDocumentCentreSource source,
            DocumentCentreInitialAction initialAction,
            IDialogService dialogService,
            IPrintService printService,
            IInvoiceEmailService emailService)
        {
            _source = source;
            _initialAction = initialAction;
            _dialogService = dialogService;
            _printService = printService;
            _emailService = emailService;

            // Commands with a can-execute check are re-queried by the Pages, CurrentPageIndex and
            // IsBusy setters; a new such command must be added to those setters or its button
            // state goes stale.
            NextPageCommand = new RelayCommand(NextPage, CanGoNext);
            PreviousPageCommand = new RelayCommand(PreviousPage, CanGoPrevious);
            ZoomInCommand = new RelayCommand(ZoomIn);
            ZoomOutCommand = new RelayCommand(ZoomOut);
            FitToPageCommand = new RelayCommand(FitToPage);
            FitToWidthCommand = new RelayCommand(FitToWidth);
            PrintCommand = new RelayCommand(Print, CanPrint);
            ExportPdfCommand = new RelayCommand(ExportPdf, CanExportPdf);
            EmailCommand = new RelayCommand(Email, CanEmail);
            RefreshCommand = new RelayCommand(Refresh, CanRefresh);

            AvailablePaperSizes = new[]
            {
                IxdevikPrintPaperSize.A4,
                IxdevikPrintPaperSize.A5,
                IxdevikPrintPaperSize.Letter,
                IxdevikPrintPaperSize.Legal,
            };

            AvailableOrientations = new[]
            {
                IxdevikPrintOrientation.Portrait,
                IxdevikPrintOrientation.Landscape,
            };

            // Print defaults; these values are copied into each print job when printing starts, so
            // changes take effect on the next print.
            SelectedPaperSize = IxdevikPrintPaperSize.A4;
            SelectedOrientation = IxdevikPrintOrientation.Portrait;
            Copies = 1;

            AvailableCopyLabels = new[]
            {
                DocumentCopyLabel.Original,
                DocumentCopyLabel.Duplicate,
                DocumentCopyLabel.Triplicate,
            };
            // The source is not loaded yet, so any render this setter triggers returns at once
            // without touching Pages.
            SelectedCopyLabel = DocumentCopyLabel.Original;

            // Read before the document is loaded; LoadAsync reads it again once the source has
            // loaded.
            RecipientEmail = source.InitialRecipientEmail;
        }

        public RelayCommand NextPageCommand { get; }
        public RelayCommand PreviousPageCommand { get; }
        public RelayCommand ZoomInCommand { get; }
        public RelayCommand ZoomOutCommand { get; }
        public RelayCommand FitToPageCommand { get; }
        public RelayCommand FitToWidthCommand { get; }
        public RelayCommand PrintCommand { get; }
        public RelayCommand ExportPdfCommand { get; }
        public RelayCommand EmailCommand { get; }
        public RelayCommand RefreshCommand { get; }

        public IReadOnlyList<IxdevikPrintPaperSize> AvailablePaperSizes { get; }
        public IReadOnlyList<IxdevikPrintOrientation> AvailableOrientations { get; }
        public IReadOnlyList<DocumentCopyLabel> AvailableCopyLabels { get; }

        /// <summary>
        /// Falls back to the bare title while DisplayTitle is null or empty, such as before the
        /// document has loaded.
        /// </summary>
        public string WindowTitle => string.IsNullOrEmpty(_source.DisplayTitle)
            ? "Ixdevik Document Centre"
            : "Ixdevik Document Centre - " + _source.DisplayTitle;

        public bool SupportsCopyLabel => _source.SupportsCopyLabel;

        public bool IsEmailConfigured => _emailService.IsConfigured;

        private IReadOnlyList<byte[]> _pages = Array.Empty<byte[]>();

        /// <summary>Image bytes for each rendered page, in order. Empty until the first render completes.</summary>
        public IReadOnlyList<byte[]> Pages
        {
            get => _pages;
            private set
            {
                // PageCount, CurrentPageImage and CurrentPageDisplay are derived from the list,
                // and navigation plus the three output commands depend on PageCount, so all of
                // them must be told when the list is replaced.
                if (SetProperty(ref _pages, value))
                {
                    OnPropertyChanged(nameof(PageCount));
                    OnPropertyChanged(nameof(CurrentPageImage));
                    OnPropertyChanged(nameof(CurrentPageDisplay));
                    NextPageCommand.RaiseCanExecuteChanged();
                    PreviousPageCommand.RaiseCanExecuteChanged();
                    PrintCommand.RaiseCanExecuteChanged();
                    ExportPdfCommand.RaiseCanExecuteChanged();
                    EmailCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public int PageCount => Pages.Count;

        private int _currentPageIndex;

        /// <summary>Zero-based index of the page currently shown in the preview.</summary>
        public int CurrentPageIndex
        {
            get => _currentPageIndex;
            set
            {
                // Keeps the index within the pages: with 3 pages, 5 becomes 2 and -1 becomes 0;
                // with no pages every value becomes 0, which is what CurrentPageImage and
                // CurrentPageDisplay expect.
                var clamped = Math.Max(0, Math.Min(value, Math.Max(0, PageCount - 1)));
                if (SetProperty(ref _currentPageIndex, clamped))
                {
                    OnPropertyChanged(nameof(CurrentPageImage));
                    OnPropertyChanged(nameof(CurrentPageDisplay));
                    NextPageCommand.RaiseCanExecuteChanged();
                    PreviousPageCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Shows a one-based position, so index 0 of 3 pages reads "1 / 3".
        /// </summary>
        public string CurrentPageDisplay => PageCount == 0 ? "0 / 0" : $"{CurrentPageIndex + 1} / {PageCount}";

        /// <summary>The page currently bound to the preview image; null until the document has been rendered.</summary>
        public byte[] CurrentPageImage => PageCount == 0 ? null : Pages[CurrentPageIndex];

        private DocumentZoomMode _zoomMode = DocumentZoomMode.FitPage;
        public DocumentZoomMode ZoomMode
        {
            get => _zoomMode;
            set => SetProperty(ref _zoomMode, value);
        }

        private double _zoomFactor = 1.0;
        public double ZoomFactor
        {
            get => _zoomFactor;
            set
            {
                // Any explicit factor, including the zoom buttons, leaves the fit modes. The
                // factor is clamped to 0.25 to 3.0, so zooming in from 2.95 stores 3.0 and zooming
                // out from 0.3 stores 0.25.
                ZoomMode = DocumentZoomMode.Custom;
                SetProperty(ref _zoomFactor, Math.Max(0.25, Math.Min(3.0, value)));
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            private set
            {
                // Output and refresh commands are disabled while busy, so their can-execute state
                // must be re-read whenever the flag flips.
                if (SetProperty(ref _isBusy, value))
                {
                    PrintCommand.RaiseCanExecuteChanged();
                    ExportPdfCommand.RaiseCanExecuteChanged();
                    EmailCommand.RaiseCanExecuteChanged();
                    RefreshCommand.RaiseCanExecuteChanged();
                }
            }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            private set => SetProperty(ref _errorMessage, value);
        }

        private string _statusMessage;
        public string StatusMessage
        {
            get => _statusMessage;
            private set => SetProperty(ref _statusMessage, value);
        }

        private IxdevikPrintPaperSize _selectedPaperSize;
        public IxdevikPrintPaperSize SelectedPaperSize
        {
            get => _selectedPaperSize;
            set => SetProperty(ref _selectedPaperSize, value);
        }

        private IxdevikPrintOrientation _selectedOrientation;
        public IxdevikPrintOrientation SelectedOrientation
        {
            get => _selectedOrientation;
            set => SetProperty(ref _selectedOrientation, value);
        }

        private int _copies;
        public int Copies
        {
            get => _copies;
            // At least one copy is printed: 0 or a negative value is stored as 1.
            set => SetProperty(ref _copies, Math.Max(1, value));
        }

        private DocumentCopyLabel _selectedCopyLabel;
        public DocumentCopyLabel SelectedCopyLabel
        {
            get => _selectedCopyLabel;
            set
            {
                if (SetProperty(ref _selectedCopyLabel, value))
                {
                    // The label changes which markings the document carries, so the preview must be rebuilt.
                    _ = RenderPagesAsync();
                }
            }
        }

        private string _recipientEmail;
        public string RecipientEmail
        {
            get => _recipientEmail;
            set => SetProperty(ref _recipientEmail, value);
        }

        /// <summary>
        /// Loads the document, renders its preview pages and, when requested, carries out the initial action
        /// (print).
        /// </summary>
        private async Task LoadAsync()
        {
            // Cleared first so that RunInitialActionIfDueAsync sees only errors from this load.
            ErrorMessage = string.Empty;
            IsBusy = true;
            try
            {
                // ConfigureAwait(true) resumes on the captured synchronization context, so the
                // property notifications that follow are raised on the thread the command started
                // on.
                await _source.LoadAsync().ConfigureAwait(true);
                OnPropertyChanged(nameof(WindowTitle));
                OnPropertyChanged(nameof(SupportsCopyLabel));
                // Replaces any address typed into the box with the document's own address each
                // time the document is loaded again.
                RecipientEmail = _source.InitialRecipientEmail;
                // RenderPagesAsync catches its own failures and reports them in ErrorMessage, so
                // the catch below mainly covers failures of loading the source.
                await RenderPagesAsync().ConfigureAwait(true);
            }
            catch (Exception ex)
            {
                ErrorMessage = "Could not load the document for preview: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }

            // Runs after finally so IsBusy is already false; PrintAsync sets it again for the
            // print job.
            await RunInitialActionIfDueAsync().ConfigureAwait(true);
        }

        /// <summary>
        /// Starts printing once when the window was opened with the print initial action and the document
        /// rendered without errors. No-op when the window was opened for plain preview.
        /// </summary>
        private async Task RunInitialActionIfDueAsync()
        {
            if (_hasRunInitialAction)
            {
                return;
            }

            if (_initialAction != DocumentCentreInitialAction.Print)
            {
                return;
            }

            // Printing is skipped when loading or rendering reported an error or produced no
            // pages; _hasRunInitialAction stays false then, so a later Refresh that succeeds will
            // still print.
            if (!string.IsNullOrEmpty(ErrorMessage) || PageCount == 0)
            {
                return;
            }

            // Set before printing, so the initial print runs once whether it succeeds, fails or is
            // cancelled.
            _hasRunInitialAction = true;
            await PrintAsync().ConfigureAwait(true);
        }

        private async Task RenderPagesAsync()
        {
            // Returns without changing Pages while the source has not loaded, which covers
            // copy-label changes made before the first load.
            if (!_source.IsLoaded)
            {
                return;
            }

            try
            {
                // Rendered at the source's default resolution; a failure empties Pages, which
                // disables navigation, printing, export and email until a later render succeeds.
                var pages = await _source.RenderPagesAsync(SelectedCopyLabel).ConfigureAwait(true);
                // Each new render starts on the first page; the index is reset first so the new
                // list is never read at an index past its end.
                CurrentPageIndex = 0;
                Pages = pages;
            }
            catch (Exception ex)
            {
                ErrorMessage = "Could not render the document preview: " + ex.Message;
                Pages = Array.Empty<byte[]>();
            }
        }

        private void NextPage() => CurrentPageIndex++;

        /// <summary>
        /// Compares against PageCount - 1, so with no pages the test is 0 &lt; -1 and Next stays
        /// disabled.
        /// </summary>
        private bool CanGoNext() => CurrentPageIndex < PageCount - 1;

        private void PreviousPage() => CurrentPageIndex--;

        private bool CanGoPrevious() => CurrentPageIndex > 0;

        /// <summary>
        /// Goes through the ZoomFactor setter, so each step also switches to Custom mode and is
        /// clamped.
        /// </summary>
        private void ZoomIn() => ZoomFactor += 0.1;

        private void ZoomOut() => ZoomFactor -= 0.1;

        private void FitToPage() => ZoomMode = DocumentZoomMode.FitPage;

        private void FitToWidth() => ZoomMode = DocumentZoomMode.FitWidth;

        /// <summary>
        /// This async void wrapper lets the command start PrintAsync; ExportPdf, Email and Refresh
        /// follow the same pattern.
        /// </summary>
        private async void Print()
        {
            await PrintAsync();
        }

        private bool CanPrint() => !IsBusy && PageCount > 0;

        private async Task PrintAsync()
        {
            if (!_source.IsLoaded)
            {
                return;
            }

            // Earlier messages are cleared so only the outcome of this print is shown.
            ErrorMessage = string.Empty;
            StatusMessage = string.Empty;

            // Checked before IsBusy is set, so an absent printer only sets the message and leaves
            // the busy state untouched.
            if (!_printService.IsPrinterAvailable())
            {
                ErrorMessage = "No printer is currently available. You can export the document as a PDF instead.";
                return;
            }

            IsBusy = true;
            try
            {
                // Pages are rendered again with the current copy label rather than taken from the
                // preview, so the printout matches the label selected at the moment of printing.
                var pages = await _source.RenderPagesAsync(SelectedCopyLabel).ConfigureAwait(true);
                var options = new IxdevikPrintJobOptions
                {
                    PaperSize = SelectedPaperSize,
                    Orientation = SelectedOrientation,
                    Copies = Copies,
                };
                var result = _printService.PrintPages(pages, options);

                // A cancelled print leaves both messages empty; the return still passes through
                // finally, which clears IsBusy.
                if (result.Cancelled)
                {
                    return;
                }

                // On failure the service's own message is shown when it has one, otherwise the
                // generic text.
                StatusMessage = result.Success ? "Sent to the printer successfully." : string.Empty;
                if (!result.Success)
                {
                    ErrorMessage = result.ErrorMessage ?? "Windows could not complete the print job.";
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Could not print the document: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void ExportPdf()
        {
            await ExportPdfAsync();
        }

        private bool CanExportPdf() => !IsBusy && PageCount > 0;

        private async Task ExportPdfAsync()
        {
            if (!_source.IsLoaded)
            {
                return;
            }

            ErrorMessage = string.Empty;
            StatusMessage = string.Empty;

            // Null means the save dialog was dismissed; the dialog runs before IsBusy is set, so
            // cancelling has nothing to undo.
            var destinationPath = _dialogService.PickSavePdfFilePath(_source.SuggestedFileName);
            if (destinationPath == null)
            {
                return;
            }

            IsBusy = true;
            try
            {
                // The PDF comes from the source's renderer with the selected copy label, not from
                // the preview images; WriteAllBytesAsync creates or overwrites the chosen file.
                var pdf = await _source.RenderToBytesAsync(SelectedCopyLabel).ConfigureAwait(true);
                await File.WriteAllBytesAsync(destinationPath, pdf).ConfigureAwait(true);
                StatusMessage = $"Saved to \"{destinationPath}\".";
            }
            catch (Exception ex)
            {
                ErrorMessage = "Could not save the PDF: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void Email()
        {
            await EmailAsync();
        }

        private bool CanEmail() => !IsBusy && PageCount > 0;

        private async Task EmailAsync()
        {
            if (!_source.IsLoaded)
            {
                return;
            }

            ErrorMessage = string.Empty;
            StatusMessage = string.Empty;

            // Checked ahead of the address, so an unconfigured service reports that regardless of
            // what was typed.
            if (!_emailService.IsConfigured)
            {
                ErrorMessage = "Email delivery is not yet available in Ixdevik. You can export the document as a PDF and send it yourself.";
                return;
            }

            // The null or whitespace test runs first, so IsValidEmail never receives a null or
            // blank string.
            if (string.IsNullOrWhiteSpace(RecipientEmail) || !IsValidEmail(RecipientEmail))
            {
                ErrorMessage = "Please enter a valid email address before sending.";
                return;
            }

            IsBusy = true;
            try
            {
                // The attachment is the same PDF that export produces; the request carries the
                // trimmed address, DisplayTitle as the invoice number and SuggestedFileName as the
                // attachment name.
                var pdf = await _source.RenderToBytesAsync(SelectedCopyLabel).ConfigureAwait(true);
                var request = new InvoiceEmailRequest
                {
                    InvoiceId = _source.EmailEntityId,
                    RecipientEmail = RecipientEmail.Trim(),
                    InvoiceNumber = _source.DisplayTitle,
                    PdfBytes = pdf,
                    PdfFileName = _source.SuggestedFileName,
                };

                var result = await _emailService.SendInvoiceAsync(request).ConfigureAwait(true);
                // The service supplies the wording in both cases, so a failed send reported
                // through the result is shown as is rather than thrown.
                if (result.Success)
                {
                    StatusMessage = result.Message;
                }
                else
                {
                    ErrorMessage = result.Message;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = "Could not send the document by email: " + ex.Message;
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void Refresh()
        {
            await LoadAsync();
        }

        private bool CanRefresh() => !IsBusy;

        /// <summary>
        /// Uses the MailAddress parser as the test; only FormatException counts as invalid, and any
        /// other exception is not caught here.
        /// </summary>
        private static bool IsValidEmail(string email)
        {
            try
            {
                _ = new MailAddress(email);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Turns a display title into a file name by replacing every character that
    /// Path.GetInvalidFileNameChars reports for the current platform with an underscore, so on
    /// Windows "INV/07" becomes "INV_07"; null, empty or whitespace-only input yields "document".
    /// </summary>
    internal static class DocumentFileNaming
    {
        public static string Sanitize(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return "document";
            }

            var invalid = Path.GetInvalidFileNameChars();
            return new string(name.Select(ch => invalid.Contains(ch) ? '_' : ch).ToArray());
        }
    }
}
