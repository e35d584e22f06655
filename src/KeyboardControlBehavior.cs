/*
 * Checks the keyboard every frame and passes Right arrow, Left arrow and Escape presses to the
 * assigned IKeyboardControllable, and does nothing while none is set.
 */
using UnityEngine;

public class KeyboardControlBehavior : MonoBehaviour
{
    public interface IKeyboardControllable
    {
        void GotoNextScene();
        void GotoPrevScene();
        void QuitApplication();
    }

    public IKeyboardControllable KeyboardControllable;

    private void Update()
    {
        if (KeyboardControllable == null)
        {
            return;
        }

        // See Unity HTML docs: https://docs.unity3d.com/ScriptReference/KeyCode.html

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            KeyboardControllable.GotoNextScene();
        }
        // Each key is checked on its own, so presses in the same frame each trigger their call.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            KeyboardControllable.GotoPrevScene();
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            KeyboardControllable.QuitApplication();
        }
    }
}
