/*
 * Turns on-screen button states into UniversalInput values each frame. Right/left set the
 * Horizontal axis and brake/gas set Vertical; right and brake win when both buttons of a pair are
 * held. Nitro follows its button directly, while Jump and Camera fire once per touch.
 */
using UnityEngine;

namespace CarSoccer
{
	public class TouchControls : MonoBehaviour
	{
		public TouchControlsButton RightButton;
        public TouchControlsButton LeftButton;
		public TouchControlsButton JumpButton;
		public TouchControlsButton GasButton;
		public TouchControlsButton BrakeButton;
		public TouchControlsButton CameraButton;
        public TouchControlsButton NitroButton;

        void Update()
        {
            // SetAxis eases toward its target, so each axis is set every frame, including 0 when
            // no button is held.
            if(RightButton.Touched)
                UniversalInput.SetAxis("Horizontal",1);
            else if(LeftButton.Touched)
                UniversalInput.SetAxis("Horizontal",-1);
            else
                UniversalInput.SetAxis("Horizontal",0);

            if(BrakeButton.Touched)
                UniversalInput.SetAxis("Vertical",-1);
            else if(GasButton.Touched)
                UniversalInput.SetAxis("Vertical",1);
            else
                UniversalInput.SetAxis("Vertical",0);
            // Jump and Camera are one-shot: the touch is consumed so a held finger fires only
            // once, and the button is up again the next frame.
            if(JumpButton.Touched)
            {
                UniversalInput.SetButton("Jump",true);
                JumpButton.Touched = false;
            }
            else
                UniversalInput.SetButton("Jump",false);

            if(CameraButton.Touched)
            {
                UniversalInput.SetButton("Camera",true);
                CameraButton.Touched = false;
            }
            else
                UniversalInput.SetButton("Camera",false);
            UniversalInput.SetButton("Nitro",NitroButton.Touched);
        }
    }
}
