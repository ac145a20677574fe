namespace ZenraTec
{
    /// <summary>
    /// Interface contains a service interaction function.
    /// </summary>
    public interface ICommnManager
    {
        /// <summary>
        /// The interface fixes no meaning or range for x; each implementation defines it.
        /// </summary>
        GuiCommnResponse GuiCommnCator(GuiCommnObject obj, int x);
    }
}
