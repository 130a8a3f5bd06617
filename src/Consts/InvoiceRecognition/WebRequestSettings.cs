/*
 * Shared web request settings: a two-minute timeout and a fixed user agent string.
 */
using System;

namespace obletec.DocumentRecognition.Consts.InvoiceRecognition
{
    public static class WebRequestSettings
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);
        public static readonly string UserAgent = "Mozilla/4.0 (compatible; MSIE 8.0)";
    }
}
