namespace JalleNor.PixCraft.Items
{
    /// <summary>
    /// Describes an item that can explode
    /// </summary>
    public interface IExplodable
    {
        /// <summary>
        /// All effects of the explosion are left to the implementer.
        /// </summary>
        void Explode();
    }
}
