/*
 * Awaits a task producing a StringBuilder; any exception is logged and an empty StringBuilder is
 * returned instead.
 */
#region

using log4net;
using System;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

#endregion

namespace obletec.DocumentRecognition.Helper
    {
    internal class AsyncHelper
        {
        private static readonly ILog log =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal static async Task<StringBuilder> AwaitAndProcessAsync(Task<StringBuilder> task)
            {
            try
                {
                // ConfigureAwait(false) lets the continuation run without the captured context.
                return await task.ConfigureAwait(false);
                }
            catch (Exception ex)
                {
                log.Error(ex);

                return new StringBuilder();
                }
            }
        }
    }
