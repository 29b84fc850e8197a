namespace NORLEVEL
{
    /// <summary>
    /// Tag of a group item in the main console's group tree (0 is the tree root).
    /// </summary>
    public class TreeList
    {
        public int groupID { get; set; }
    }
}
