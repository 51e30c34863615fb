namespace _WELVOTRO.MobileCommon.Forms
{
    /// <summary>
    /// The eFormItemType values under the names FormPage shows answers by.
    /// </summary>
    public enum FormItemTypeEnum
    {
        Image = (int)eFormItemType.PictureUploadQuestion,
        DropDown = (int)eFormItemType.MultiChoiceQuestion,
        Number = (int)eFormItemType.IntegerQuestion,
        Date = (int)eFormItemType.DateTimeQuestion,
        Decimal = (int)eFormItemType.DecimalQuestion,
        FreeText = (int)eFormItemType.TextQuestion,
        CaptureList = (int)eFormItemType.MultiPictureUploadQuestion
    }
}
