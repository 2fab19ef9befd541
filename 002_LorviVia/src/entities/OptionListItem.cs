namespace LorviVia.entities
{
    /// <summary>
    /// One entry of an option list box: the option's id and the text shown for it.
    /// </summary>
    public class OptionListItem
    {
        public int OptionId { get; set; }
        public string DisplayName { get; set; }
    }
}
