using UnityEngine.SceneManagement;
using UnityEngine;

namespace JalleNor.PixCraft.Scenes
{
    /// <summary>
    /// Returns to the WorldManager scene after clearing the static controllers left from the
    /// previous scene.
    /// </summary>
    public class LoadMainMenuController : MonoBehaviour
    {
        /// <summary>
        /// Controllers are cleared before the load, so the next scene does not find the previous
        /// world's Current instances.
        /// </summary>
        private void Start()
        {
            //Clear out static singleton data
            SceneHelper.DeleteStaticControllers();

            //Return to Main menu - project
            SceneManager.LoadScene("WorldManager", LoadSceneMode.Single);
        }
    }
}
