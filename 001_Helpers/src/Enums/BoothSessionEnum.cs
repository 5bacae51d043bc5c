namespace Helpers.Enums
{
    /// <summary>
    /// Don't need int's set here but in case I need to somehow export these to the Live Booth File
    /// this will assist
    /// </summary>
    public enum BoothSessionEnum
    {
        /// <summary>
        /// Numbering starts at 1, so default(BoothSessionEnum) is 0 and matches no member.
        /// </summary>
        Photo = 1,
        GIF = 2,
        Boomerang = 3,
        Video = 4
    }
}
