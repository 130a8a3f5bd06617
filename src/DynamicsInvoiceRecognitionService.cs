/*
 * Turns a PDF invoice into per-field recognition results for a caller-supplied list of fields.
 * ExtractPDFContent must run first: it fills the shared extraction data with the document text,
 * position table and page images, and the other public methods read from it. Each requested field
 * is parsed from the whole document text, or from OCR of a cropped page region when the field has
 * OCR settings. Page images that are missing are rendered on demand and cached back into the same
 * extraction data, so later crops of that page reuse them.
 */
using obletec.DocumentRecognition.DataObjects;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.InvoiceRecognition.Dynamics;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using obletec.DocumentRecognition.Extraction;
using obletec.DocumentRecognition.Helper;
using obletec.DocumentRecognition.InvoiceRecognition;
using obletec.DocumentRecognition.OCR;
using obletec.Pdf.Common;
using JobOptions = obletec.DocumentRecognition.DataObjects.PDFtoImage.JobOptions;
using obletec.SyncFusion.License;
using ImageMagick;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace obletec.DocumentRecognition
{
    public class DynamicsInvoiceRecognitionService
    {
        #region Fields

        private InvoiceRecognition.InvoiceRecognition _InvoiceRecognition;

        private static readonly log4net.ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the file bytes, pages to extract, requested fields and the company's own VAT
        /// id; must be set before ExtractPDFContent or RecognitionAsync is called.
        /// </summary>
        public DynamicsJobOptions DynamicsInvoiceRecognitionJobOptions { get; set; }

        /// <summary>
        /// Stays null until ExtractPDFContent succeeds, so the recognition methods and
        /// GetImageOfPage all depend on that call having run.
        /// </summary>
        private ExtractionData _ExtractionData;

        #endregion Fields

        #region Constructor

        public DynamicsInvoiceRecognitionService()
        {
            log.Info("Init Dynamics Invoice Recognition Service");

            // License registration happens before any PDF or image work can start in this
            // instance.
            Init.RegisterLicense();
            _InvoiceRecognition = new InvoiceRecognition.InvoiceRecognition();
        }

        public DynamicsInvoiceRecognitionService(DynamicsJobOptions dynamicsInvoiceRecognitionJobOptions) : this()
        {
            DynamicsInvoiceRecognitionJobOptions = dynamicsInvoiceRecognitionJobOptions;
        }

        #endregion Constructor

        /// <summary>
        /// Get the Text and PageImages from the PDF, saved in _ExtractionData
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public async Task ExtractPDFContent()
        {
            // Checked up front so a missing configuration fails with a clear error instead of a
            // null dereference inside the extractor.
            if (DynamicsInvoiceRecognitionJobOptions == null)
            {
                throw new ArgumentNullException("_DynamicsInvoiceRecognitionJobOptions");
            }

            try
            {
                _ExtractionData = await Extractor.GetExtractionDataAsync(DynamicsInvoiceRecognitionJobOptions.FileBytes, DynamicsInvoiceRecognitionJobOptions.PagesToExtract);
            }
            catch (Exception e)
            {
                log.Error(e);
                // Rethrown after logging, so _ExtractionData keeps its previous value, which is
                // null on a first call.
                throw;
            }
        }

        /// <summary>
        /// Same as VAT but with a list result Validator
        /// </summary>
        public async Task<VendorVatId> TryGetVendorVatIdAsync()
        {
            VATIdRecognitionResult vatId = null;

            // Reads the extracted text, so ExtractPDFContent must already have completed.
            var result = await VATId.GetDataAsync(_ExtractionData.Text);

            // Drops the company's own VAT id, low-quality matches and ids whose validation came
            // back invalid, leaving only plausible vendor candidates.
            result.RemoveAll(v => v.Value == DynamicsInvoiceRecognitionJobOptions.CompanyVATId ||
                                  v.IsCrappy || v.Verified == VATIdValidationResult.Invalid);

            // A single survivor is taken as the vendor id; with two or more survivors Result is
            // still true but VatId stays null, for example two valid foreign ids give Result true
            // and VatId null.
            if (result != null && result.Count == 1)
            {
                vatId = result.First();
            }

            return new VendorVatId
            {
                Result = result != null && result.Count > 0,
                VatId = vatId
            };
        }

        /// <summary>
        /// Return all recognized Informations in a pdf
        /// </summary>
        public async Task<DynamicsRecognitionResult> RecognitionAsync()
        {
            // Fields are appended in the order they were requested, so a failure part-way still
            // returns the fields already added, with State set to Error.
            var result = new DynamicsRecognitionResult();

            try
            {
                #region PositionTable

                // The position table comes from ExtractPDFContent as is; nothing is recognized
                // again here.
                if (DynamicsInvoiceRecognitionJobOptions.ExtractInvoiceItems)
                {
                    result.InvoicePositionTableList = _ExtractionData.InvoicePositionTable;
                }
                #endregion

                #region Fields

                // Fields are processed one after another, and any crop OCR is awaited before the
                // next field starts, so page renders and cache writes never overlap.
                foreach (var fieldItem in DynamicsInvoiceRecognitionJobOptions.Fields)
                {
                    switch (fieldItem.FieldClassType)
                    {
                        // Every standard field type uses the same pattern: without OCR settings
                        // the whole document text is parsed and the flag passed is true; with OCR
                        // settings only the OCR text of the cropped region is parsed and the flag
                        // is false.
                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.InvoiceNumber:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    InvoiceNumber
                                        .GetData(
                                            fieldItem.OCRSettings == null
                                                ? _ExtractionData.Text
                                                : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                            fieldItem.OCRSettings == null)
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            });

                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.InvoiceDate:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    InvoiceDate
                                        .GetData(
                                            fieldItem.OCRSettings == null
                                                ? _ExtractionData.Text
                                                : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                            fieldItem.OCRSettings == null)
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            });
                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.InvoiceTotal:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    InvoiceTotal
                                        .GetData(
                                            fieldItem.OCRSettings == null
                                                ? _ExtractionData.Text
                                                : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                            fieldItem.OCRSettings == null)
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            });

                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.DueDate:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    DueDate
                                        .GetData(
                                            fieldItem.OCRSettings == null
                                                ? _ExtractionData.Text
                                                : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                            fieldItem.OCRSettings == null)
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            });

                            break;

                        // VAT ids go through the same full-text or crop choice, but the company's
                        // own id is then removed so only other parties' ids are reported.
                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.VATId:

                            var extractedVats = new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    (await
                                            VATId
                                                .GetDataAsync(
                                                    fieldItem.OCRSettings == null
                                                        ? _ExtractionData.Text
                                                        : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                                    fieldItem.OCRSettings == null))
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            };
                            // Unlike TryGetVendorVatIdAsync, low-quality and invalid candidates
                            // are kept here; only the exact company id is filtered out.
                            extractedVats.Results.RemoveAll(v => v.Value == DynamicsInvoiceRecognitionJobOptions.CompanyVATId);
                            
                            result.Fields.Add(extractedVats);

                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.IBAN:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results = DocumentRecognition.InvoiceRecognition.IBAN
                                    .GetData(
                                        fieldItem.OCRSettings == null
                                            ? _ExtractionData.Text
                                            : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                        fieldItem.OCRSettings == null)
                                    .ConvertAll(t => (BaseRecognitionResult) t)
                            });
                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.SWIFT:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results = DocumentRecognition.InvoiceRecognition.SWIFT
                                    .GetData(
                                        fieldItem.OCRSettings == null
                                            ? _ExtractionData.Text
                                            : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                        fieldItem.OCRSettings == null)
                                    .ConvertAll(t => (BaseRecognitionResult) t)
                            });
                            break;

                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.ValueAddedTax:
                            result.Fields.Add(new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                            {
                                FieldId = fieldItem.FieldId,
                                RequestedFormat = fieldItem.RequestedFormat,
                                FieldClassType = fieldItem.FieldClassType,
                                Results =
                                    DocumentRecognition.InvoiceRecognition.VAT
                                        .GetData(
                                            fieldItem.OCRSettings == null
                                                ? _ExtractionData.Text
                                                : await GetValueFromImageCrop(fieldItem.OCRSettings),
                                            fieldItem.OCRSettings == null)
                                        .ConvertAll(t => (BaseRecognitionResult) t)
                            });
                            break;

                        // Custom fields have no parser of their own, so they can only be read from
                        // a cropped region.
                        case Enums.InvoiceRecognition.DynamicsOCR.FieldClassType.Custom:
                            if (fieldItem.OCRSettings == null)
                            {
                                // Without OCR settings a blank item is added, with no FieldId,
                                // format or results, which keeps one entry per requested field.
                                result.Fields.Add(
                                    new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem());
                            }
                            else
                            {
                                result.Fields.Add(
                                    new DataObjects.InvoiceRecognition.Dynamics.FieldResultItem
                                    {
                                        FieldId = fieldItem.FieldId,
                                        RequestedFormat = fieldItem.RequestedFormat,
                                        FieldClassType = fieldItem.FieldClassType,
                                        Results =
                                            ConvertToTargetFormat(
                                                await GetValueFromImageCrop(fieldItem.OCRSettings),
                                                fieldItem.RequestedFormat, out var exception),
                                        ExceptionMessage = exception?.Message
                                    });
                            }

                            break;
                    }
                }

                #endregion

                result.State = ResultState.Completed;
            }
            catch (Exception e)
            {
                log.Error(e);
                // Any exception from a parser, page render or crop marks the whole result as an
                // error instead of propagating to the caller.
                result.State = ResultState.Error;
            }

            return result;
        }

        /// <summary>
        /// Shared with DynamicsOCRService. An empty list means there was no text to convert, while
        /// a null return means conversion failed and the out exception holds the cause.
        /// </summary>
        internal static List<BaseRecognitionResult> ConvertToTargetFormat(StringBuilder sb, Enums.InvoiceRecognition.DynamicsOCR.RequestedFormat requestedFormat, out Exception exception)
        {
            exception = null;
            // An empty builder is what GetValueFromImageCrop returns when OCR fails, so a failed
            // crop ends up here as an empty result, not an error.
            if (sb == null || sb.Length == 0)
            {
                return new List<BaseRecognitionResult>();
            }

            try
            {
                switch (requestedFormat)
                {
                    case Enums.InvoiceRecognition.DynamicsOCR.RequestedFormat.Text:
                        // Text format performs no parsing: the entire OCR text becomes one result
                        // with an empty second value and false as its flag.
                        return new List<TextRecognitionResult>
                            {new TextRecognitionResult(sb.ToString(), string.Empty, false)}
                            .ConvertAll(t => (BaseRecognitionResult)t);

                    case Enums.InvoiceRecognition.DynamicsOCR.RequestedFormat.Date:
                        // Dates and currency amounts reuse the invoice date and invoice total
                        // parsers, with false passed for the flag that the full-text path sets to
                        // true.
                        return InvoiceRecognition.InvoiceDate.GetData(sb, false)
                            .ConvertAll(t => (BaseRecognitionResult)t);

                    case Enums.InvoiceRecognition.DynamicsOCR.RequestedFormat.Currency:
                        return InvoiceRecognition.InvoiceTotal.GetData(sb, false)
                            .ConvertAll(t => (BaseRecognitionResult)t);

                    default:
                        // Thrown inside the try, so an unsupported format is logged and returned
                        // through the out parameter, not thrown to the caller.
                        throw new Exception("Unknown TargetFormat");
                }
            }
            catch (Exception e)
            {
                log.Error(e);

                exception = e;
            }

            return null;
        }

        /// <summary>
        /// Errors in rendering, cropping or OCR are logged and swallowed, so callers always receive
        /// a builder, possibly an empty one.
        /// </summary>
        private async Task<StringBuilder> GetValueFromImageCrop(OCRSettings ocrSettings)
        {
            var sb = new StringBuilder();
            
            try
            {
                // Only the crop is disposed by the using block; the full page image stays in the
                // cache for later fields on the same page.
                using (var imageCrop = ImageHelper.CropImage(await GetImageOfPage(ocrSettings.PageNumber), ocrSettings))
                {
                    sb.Append(OCR.OCR.GetTextFromImage(imageCrop));
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }

            return sb;
        }

        /// <summary>
        /// Lazily fills the page-image cache in _ExtractionData; pages already extracted by
        /// ExtractPDFContent are returned without converting again.
        /// </summary>
        private async Task<MagickImage> GetImageOfPage(int pageNumber)
        {
            if (!_ExtractionData.PageImages.ContainsKey(pageNumber))
            {
                // Converts only the single page that is missing, at a fixed 115 DPI on both axes.
                var convertionService = new PdfToImageService(new JobOptions
                {
                    FileBytes = DynamicsInvoiceRecognitionJobOptions.FileBytes,
                    PagesToConvert = new List<int> { pageNumber },
                    DpiX = 115,
                    DpiY = 115
                });

                var convertResult = await convertionService.StartConvertionAsync();
                // The first converted file is taken as the image of that page, since exactly one
                // page was requested.
                _ExtractionData.PageImages.Add(pageNumber, new MagickImage(convertResult.Files[0].Data));
            }

            return _ExtractionData.PageImages[pageNumber];
        }
    }
}
