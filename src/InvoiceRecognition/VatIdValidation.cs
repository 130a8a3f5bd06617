/*
 * Checks a VAT id against the Vatstack REST API and maps the outcome to a VATIdValidationResult.
 * It first fetches the account's stored validations and reuses the first one whose Query equals
 * the id. Otherwise it reads the hit quota and posts a new validation only while Used is below
 * Capacity. Every request carries the API key. Any exception, including a response with no
 * deserialized data, is logged and reported as NotVerified.
 */
using obletec.DocumentRecognition.Consts.InvoiceRecognition;
using obletec.DocumentRecognition.DataObjects.VatstackAPIResponse;
using obletec.DocumentRecognition.Enums.InvoiceRecognition;
using log4net;
using RestSharp;
using System;
using System.Linq;
using System.Reflection;

namespace obletec.DocumentRecognition.InvoiceRecognition
{
    public static class VatIdValidation
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly string _APIKEY = "YOUR_VATSTACK_API_KEY";

        public static VATIdValidationResult Validate(string vatId)
        {
            log.Debug("Trying to verify the VAT Id via vatstack API");
            try
            {
                // The custom JsonNetSerializer is registered on the client and deserializes each
                // typed response below.
                var restClient = new RestClient("https://vatstack.com").UseSerializer(() => new RestSharpCustomization.JsonNetSerializer());

                // Find if we already have informations about the vatid in our cache
                var restrequestCache = new RestRequest("api/validations", Method.GET);

                restrequestCache.AddHeader("content-type", "application/json");
                restrequestCache.AddParameter("key", _APIKEY);

                // String == is an exact, case-sensitive comparison, so an id that differs from the
                // stored Query in case or spacing misses the cache and leads to a quota check and
                // a new post.
                var cache = restClient.Execute<ValidationsResponse>(restrequestCache).Data.Validations.FirstOrDefault(v => v.Query == vatId);

                if (cache != null)
                {
                    log.Warn("VAT Id found in Cache - use this result...");

                    // A blank Valid maps to NotVerified. Otherwise bool.Parse chooses between
                    // valid and fake, and text that is not a boolean throws into the catch, which
                    // also gives NotVerified.
                    if (string.IsNullOrWhiteSpace(cache.Valid))
                        return VATIdValidationResult.NotVerified;

                    return (bool.Parse(cache.Valid)) ? VATIdValidationResult.VerifiedValidVATNumber : VATIdValidationResult.VerifiedFakeVATNumber;
                }
                else
                {
                    // check if we can request the online API

                    var restrequestHit = new RestRequest("api/hits", Method.GET);
                    restrequestHit.AddHeader("content-type", "application/json");
                    restrequestHit.AddParameter("key", _APIKEY);

                    var hit = restClient.Execute<HitsResponse>(restrequestHit);

                    // With Used 49 and Capacity 50 one more post is made; with 50 of 50 the method
                    // returns NotVerified without posting.
                    if (hit.Data.Used < hit.Data.Capacity)
                    {
                        log.Warn("Trying to hit the API...");

                        var restrequestHitVAT = new RestRequest("api/validations", Method.POST);

                        restrequestHitVAT.AddHeader("content-type", "application/json");
                        // The key is pinned to the query string, while the JSON body carries the
                        // id under the name query.
                        restrequestHitVAT.AddParameter("key", _APIKEY, ParameterType.QueryString);
                        restrequestHitVAT.AddJsonBody(new { query = vatId });

                        var response = restClient.Execute<ValidationResponse>(restrequestHitVAT);

                        if (string.IsNullOrWhiteSpace(response.Data.Valid))
                            return VATIdValidationResult.NotVerified;

                        return (bool.Parse(response.Data.Valid)) ? VATIdValidationResult.VerifiedValidVATNumber : VATIdValidationResult.VerifiedFakeVATNumber;
                    }
                    else
                    {
                        log.Warn("Vatstack API max hits reached - can not verify the VAT Id");
                        return VATIdValidationResult.NotVerified;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network errors, null Data or Validations, and parse errors all end here as
                // NotVerified.
                log.Error(ex);
                return VATIdValidationResult.NotVerified;
            }

        }
    }
}
