namespace App2
{
    /// <summary>
    /// How IKeyboardManager makes room for the keyboard: slide the elements up, or grow their
    /// height from the collapsed height.
    /// </summary>
    public enum Adjustment
    {
        PanWithKeyboard,
        Size,
    }
}
