using System;
using System.Globalization;
using System.Threading;

namespace inPoint.Core.API.Shared
{
    /// <summary>
    /// Runs a block in another culture (e.g. a calendar token's language) and restores the thread's
    /// cultures on Dispose. An empty or unknown culture name leaves the cultures as they are.
    /// </summary>
    public sealed partial class CultureScope : IDisposable
    {
        private readonly CultureInfo _previousCulture;
        private readonly CultureInfo _previousUICulture;

        public CultureScope(string cultureName, bool includeUICulture)
        {
            _previousCulture = Thread.CurrentThread.CurrentCulture;
            _previousUICulture = Thread.CurrentThread.CurrentUICulture;
            if (string.IsNullOrEmpty(cultureName))
                return;
            CultureInfo culture;
            try
            {
                culture = CultureInfo.GetCultureInfo(cultureName);
            }
            catch (CultureNotFoundException)
            {
                return;
            }
            Thread.CurrentThread.CurrentCulture = culture;
            if (includeUICulture)
                Thread.CurrentThread.CurrentUICulture = culture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _previousCulture;
            Thread.CurrentThread.CurrentUICulture = _previousUICulture;
        }
    }
}
