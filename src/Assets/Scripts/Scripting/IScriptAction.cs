namespace JalleNor.PixCraft.Scripting
{
    /// <summary>
    /// A script is made up of actions that will be used by NPCs or within maps
    /// Actions make up state of NPC, or prompt player for action during a map
    /// </summary>
    public interface IScriptAction
    {
        /// <summary>
        /// Returns the action to its start so Update can run through it again.
        /// </summary>
        void Reset();
        bool Update(); /// return true when the action is complete, allowing the queue to progress
    }
}
