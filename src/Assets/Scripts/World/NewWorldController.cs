 /*
  * On start, clears static controllers through SceneHelper first and then loads the scene named
  * "Main".
  */
 using JalleNor.PixCraft.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalleNor.PixCraft.World
{
    public class NewWorldController : MonoBehaviour
    {
        // Use this for initialization
        private void Start()
        {
            SceneHelper.DeleteStaticControllers();

            SceneManager.LoadScene("Main");
        }
    }
}
