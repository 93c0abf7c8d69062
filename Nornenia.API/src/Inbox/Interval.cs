/*
 * Date range with nullable ends; either bound may be left unset.
 */
using System;

namespace Nornenia.API.Inbox
{
    public class Interval
    {
        public DateTime? dtFrom;
        public DateTime? dtTo;
    }
}
