/*
 * Lets a person change Unity's Time.timeScale from the number keys while the game runs, checking
 * the keys once per frame in Update.
 */
using UnityEngine;

namespace MLAgents
{
    // This allows us to adjust the timescale while training, speeding up training when no rendering
    // is necessary
    public class AdjustTrainingTimescale : MonoBehaviour
    {   
        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1)) Time.timeScale = 1;
            if (Input.GetKeyDown(KeyCode.Alpha2)) Time.timeScale = 2;
            if (Input.GetKeyDown(KeyCode.Alpha3)) Time.timeScale = 3;
            if (Input.GetKeyDown(KeyCode.Alpha4)) Time.timeScale = 4;
            if (Input.GetKeyDown(KeyCode.Alpha5)) Time.timeScale = 5;
            if (Input.GetKeyDown(KeyCode.Alpha6)) Time.timeScale = 6;
            if (Input.GetKeyDown(KeyCode.Alpha7)) Time.timeScale = 7;
            if (Input.GetKeyDown(KeyCode.Alpha8)) Time.timeScale = 8;
            if (Input.GetKeyDown(KeyCode.Alpha9)) Time.timeScale = 9;
            // Checked last, so pressing 3 and 0 in the same frame gives 6, and each further press
            // of 0 doubles again, e.g. 4 becomes 8 and then 16.
            if (Input.GetKeyDown(KeyCode.Alpha0)) Time.timeScale *= 2;
        }
    }
}
