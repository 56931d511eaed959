/*
 * Describes one control-value request: the control name plus flags for contextual resolution,
 * formatting and date-range expansion. Only ControlName and IsCheckExistOnly can change after
 * construction. Copy duplicates all five values, so a resolver can alter the copy without touching
 * the caller's instance.
 */
namespace RalsaZo.Atlas.CommonClient.AddIn.Common
{
    public class ResolveControlParameter
    {
        public ResolveControlParameter(string controlName, bool isContextual, bool isFormatted, bool isExpandRoundedDates)
        {
            ControlName = controlName;
            IsContextual = isContextual;
            IsFormatted = isFormatted;
            IsExpandRoundedDates = isExpandRoundedDates;
        }

        public string ControlName { get; set; }
        public bool IsContextual { get; }
        public bool IsFormatted { get; }
        public bool IsExpandRoundedDates { get; }

        public bool IsCheckExistOnly { get; set; }

        public ResolveControlParameter Copy()
        {
            return new ResolveControlParameter(ControlName, IsContextual, IsFormatted, IsExpandRoundedDates)
            {
                IsCheckExistOnly = IsCheckExistOnly,
            };
        }
    }
}
