/*
 * Converts text to a ChannelSecurityMode case-sensitively, using ActiveDirectory for null or
 * unrecognized text.
 */
using System;

namespace RalsaZo.Atlas.Common.PCL
{
    //***********
    public static class AtlasEnum
    {
        //********
        public static ChannelSecurityMode Parse(string value)
        {
            // Numeric text such as "7" parses even when no member has that value, so no fallback
            // happens in that case.
            if (!Enum.TryParse<ChannelSecurityMode>(value, out var mode))
            {
                mode = ChannelSecurityMode.ActiveDirectory;
            }
            return mode;
        }
    }
}
