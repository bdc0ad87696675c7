using System;

namespace Obravel.Common
{
    public static class CustomDate
    {
        /// <summary>
        /// The current time in whole seconds since the Unix epoch.
        /// </summary>
        public static int Now
        {
            get { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }
    }
}
