/*
 * Tracks whether a UI element is pressed from pointer down and up events, and clears the flag on
 * disable so a button hidden mid-press does not stay held.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CarSoccer
{
	public class TouchControlsButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public bool Touched { get; set; }

        void OnDisable()
        {
            Touched = false;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            Touched = true;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            Touched = false;
        }
    }
}
