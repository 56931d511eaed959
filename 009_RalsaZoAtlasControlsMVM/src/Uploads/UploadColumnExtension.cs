/*
 * Reads and writes upload column options kept as string attributes. Instruction and zero skipping
 * live in the column's own attribute map. Turning validation off and number sequence settings live
 * in the attribute map of the column's output field. Booleans are stored as their ToString text,
 * "True" or "False".
 */
using System.Collections.Generic;

using RalsaZo.Atlas.Common.PCL;
using RalsaZo.Atlas.Common.PCL.PresentationLayer;
using RalsaZo.Atlas.Common.PCL.PresentationLayer.Query;
using RalsaZo.Atlas.Common.PCL.Query;

namespace RalsaZo.Atlas.Controls.MVM.Uploads
{
    public static class UploadColumnExtension
    {
        static readonly string POSITIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurDebit";
        static readonly string NEGATIVE_FIELD_KEY = "Table.LedgerJournalTrans.AmountCurCredit";
        static readonly string OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetAccount";
        static readonly string AX_2012_OFFSET_ACCOUNT_FIELD_KEY = "Table.LedgerJournalTrans.OffsetLedgerDimension_MainAccount";

        /// <summary>
        /// Returns null when the column has no instruction attribute.
        /// </summary>
        public static string GetInstruction(this UploadColumn column)
        {
            string instruction;
            column.Attributes.TryGetValue(ColumnAttributes.Instructions, out instruction);
            return instruction;
        }

        public static bool GetIsUnique(this UploadColumn column) => column.IsUnique;

        public static void SetIsUnique(this UploadColumn column, bool isUnique) => column.IsUnique = isUnique;

        public static bool GetIsVisible(this UploadColumn column) => column.IsVisible;

        public static void SetIsVisible(this UploadColumn uploadColumn, bool isVisible) => uploadColumn.IsVisible = isVisible;

        /// <summary>
        /// A missing attribute, or text that does not parse as a boolean, both read as false.
        /// </summary>
        public static bool GetIsSkipZero(this UploadColumn column)
        {
            var result = false;
            if(column.Attributes.TryGetValue(ColumnAttributes.SkipZero, out var skipZeroAttribute))
            {
                bool.TryParse(skipZeroAttribute, out result);
            }
            return result;
        }

        public static void SetIsSkipZero(this UploadColumn column, bool isSkipZero) =>
            column.Attributes[ColumnAttributes.SkipZero] = isSkipZero.ToString();

        /// <summary>
        /// Reads the output field's attributes, not the column's. A missing key gives false, but
        /// text that is not a boolean makes bool.Parse throw FormatException.
        /// </summary>
        public static bool GetIsDisable(this UploadColumn column)
        {
            var value = false;
            if (column.Field.Attributes.TryGetValue("DisableFieldValidation", out var skipZeroAttribute))
            {
                value = bool.Parse(skipZeroAttribute);
            }

            return value;
        }

        public static void SetIsDisable(this UploadColumn column, bool isDisable)
        {
            var fieldOutput = column.Field;
            // Removing the key first and writing it only for true means that turning validation
            // back on leaves no attribute at all. GetIsDisable then reads that as false.
            fieldOutput.Attributes.Remove("DisableFieldValidation");
            if (isDisable)
            {
                fieldOutput.Attributes["DisableFieldValidation"] = isDisable.ToString();
            }
        }

        /// <summary>
        /// Marks the output field as number-sequenced and stores the condition and sequence code on
        /// it. The sequence code goes into the field's Value. It also records the ledger journal
        /// debit, credit and offset account field keys that go with the sequence; the offset account
        /// key is the 2012 one on the AX2012 platform.
        /// </summary>
        public static void SetNumberSequence(this UploadColumn column, NumberSequenceCondition condition, string sequenceCode, DataPlatform platform)
        {
            var fieldOutput = column.Field;
            fieldOutput.Attributes["NumberSequence"] = bool.TrueString;
            fieldOutput.NumSeqCondition = condition;
            fieldOutput.Value = sequenceCode;

            fieldOutput.Attributes["PositiveFieldKey"] = POSITIVE_FIELD_KEY;
            fieldOutput.Attributes["NegativeFieldKey"] = NEGATIVE_FIELD_KEY;
            fieldOutput.Attributes["OffsetAccountKey"] = platform == DataPlatform.AX2012 ? AX_2012_OFFSET_ACCOUNT_FIELD_KEY : OFFSET_ACCOUNT_FIELD_KEY;
            // This has two arguments, so it calls the column's own SetNumberSequence rather than
            // recursing into this extension.
            column.SetNumberSequence(condition, sequenceCode);
        }
    }
}
