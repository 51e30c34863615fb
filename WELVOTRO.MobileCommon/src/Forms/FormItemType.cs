/*
 * Each eFormItemType value appears here as an int constant, so it can be compared with a plain int
 * field or used as a switch case label without a cast.
 */
namespace _WELVOTRO.MobileCommon.Forms
{
    /// <summary>
    /// eFormItemType values as int constants, for comparing with FormItem.FormItemType.
    /// </summary>
    public static class FormItemType
    {
        public const int InformationText = (int)eFormItemType.Information;
        public const int PictureQuestion = (int)eFormItemType.PictureUploadQuestion;
        public const int MultiChoiceQuestion = (int)eFormItemType.MultiChoiceQuestion;
        public const int Integer = (int)eFormItemType.IntegerQuestion;
        public const int DateTime = (int)eFormItemType.DateTimeQuestion;
        public const int Decimal = (int)eFormItemType.DecimalQuestion;
        public const int Text = (int)eFormItemType.TextQuestion;
        /// <summary>
        /// This is a separate value from PictureQuestion, so a test against one constant does not
        /// match the other.
        /// </summary>
        public const int MultiPictureQuestion = (int)eFormItemType.MultiPictureUploadQuestion;
    }
}
