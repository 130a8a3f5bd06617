// Stand-in for the maker's obletec.VAT package, which asks the EU's VIES register and is not served
// here. It answers from a register file: one registered VAT id a line, named by the environment
// variable VIES_REGISTER. Without a register nothing is registered.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace obletec.VAT
{
    public class VatCheckResult
    {
        public bool Valid { get; set; }
    }

    public static class VatValidator
    {
        public static async Task<VatCheckResult> CheckVat(string vatId)
        {
            string register = Environment.GetEnvironmentVariable("VIES_REGISTER");
            if (string.IsNullOrEmpty(register))
            {
                return new VatCheckResult { Valid = false };
            }

            string[] registeredIds = await File.ReadAllLinesAsync(register).ConfigureAwait(false);
            return new VatCheckResult { Valid = registeredIds.Any(id => id.Trim() == vatId) };
        }
    }
}
