namespace BarcodeOCR.Contracts.Models
{
    /// <summary>
    /// Why a document (or part) is an error document, or None/Success when it is not.
    /// </summary>
    public enum ErrorReason
    {
        None = 0,
        Success,
        NoBarcodeFound,
        NoBarcodesFound,
        Document_Barcode_Not_Found,
        BarcodePages,
        IsErrorDocument,
        ImageDocumentError,
        NoData,
        NoMatch,
        MatchTimeout,
        NotSingleMatch,
        NonSpecificMatch,
        SameAsLastValue
    }
}
