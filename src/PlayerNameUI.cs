/*
 * Pools floating name labels over world objects. Each label registers itself in Start and stays
 * hidden until ShowLabel gives it a target. ShowLabel reuses the label already following that
 * target, else the first free one, and does nothing when none is free. Each frame a label projects
 * its target plus Offset into viewport space and scales that to the canvas size, moving off-screen
 * when the point is behind the camera.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace CarSoccer
{
    internal class PlayerNameUI : MonoBehaviour
    {
        public Vector3 Offset;

        static readonly List<PlayerNameUI> s_AllLabels = new List<PlayerNameUI>();

        Image m_Image;
        Text m_Text;
        RectTransform m_Rect;
        RectTransform m_CanvasRect;
        Camera m_Camera;
        Transform m_Target;

        void Start()
        {
            m_Rect = GetComponent<RectTransform>();
            // Being first among siblings draws the label behind the other UI under the same
            // parent.
            transform.SetAsFirstSibling();
            m_CanvasRect = GetComponentInParent<Canvas>().GetComponent<RectTransform>();
            m_Camera = Camera.main;
            m_Text = GetComponentInChildren<Text>();
            m_Image = GetComponent<Image>();
            s_AllLabels.Add(this);
            // A label is registered only once its Start has run, so ShowLabel cannot use it before
            // then.
            gameObject.SetActive(false);
        }

        public void OnDestroy()
        {
            s_AllLabels.Remove(this);
        }

        public static void ShowLabel(Transform target,string text,Color color)
        {
            PlayerNameUI labelToUpdate = null;
            PlayerNameUI labelForNewTarget = null;
            foreach(PlayerNameUI other in s_AllLabels)
            {
                if(null == labelForNewTarget && !other.HasTarget)
                {
                    labelForNewTarget = other;
                }
                // A label already following this target wins over any free label found earlier in
                // the list.
                if(other.m_Target == target)
                {
                    labelToUpdate = other;
                    break;
                }
            }
            if(null == labelToUpdate)
                labelToUpdate = labelForNewTarget;
            if(null == labelToUpdate)
                return;
            labelToUpdate.SetTarget(target,text,color);
        }

        bool HasTarget { get { return null != m_Target; } }

        void SetTarget(Transform target,string text,Color color)
        {
            m_Target = target;
            m_Text.text = text;
            m_Image.color = color;
            gameObject.SetActive(true);
        }

        void LateUpdate()
        {
            if(null == m_Target)
            {
                gameObject.SetActive(false);
                return;
            }
            Vector3 pos = m_Camera.WorldToViewportPoint(m_Target.position + Offset);
            if(pos.z >= 0.0f)
            {
                // Viewport coordinates run 0 to 1, so a point at (0.5, 0.25) on a 1920x1080 canvas
                // anchors at (960, 270).
                float x = pos.x * m_CanvasRect.sizeDelta.x;
                float y = pos.y * m_CanvasRect.sizeDelta.y;
                m_Rect.anchoredPosition = new Vector2(x,y);
            }
            else
                Hide();
        }

        void Hide()
        {
            m_Rect.anchoredPosition = new Vector2(-999,-999);
        }
    }
}
