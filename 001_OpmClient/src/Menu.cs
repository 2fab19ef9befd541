namespace OpmClient
{
    /// <summary>
    /// The menu items of the program; each value is the server's id of the form whose right shows
    /// the item.
    /// </summary>
    public enum Menu
    {
        AddOptionSetToKey = 1,
        MoveOptions = 2,
        DisplayKeyContent = 3,
        DeleteKeyContent = 4
    }
}
