namespace App2.Enums
{
    /// <summary>
    /// Icon types of AppHelper.GetIconText for items that have no pathway step of their own.
    /// </summary>
    public enum ActionTypeEnums
    {
        Action = 8,
        Walkin = 10
    }
}
