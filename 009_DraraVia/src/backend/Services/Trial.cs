/*
 * Trial state: active flag, days remaining and expiry, settable only within the assembly.
 */
using System;

namespace DraraVia.Services
{
    public class Trial
    {
        public bool Active { get; internal set; }
        public int DaysRemaining { get; internal set; }
        public DateTime ExpiryDate { get; internal set; }
    }
}
