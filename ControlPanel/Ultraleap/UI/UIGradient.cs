/*
 * Tints the Graphic on its object with a gradient between two colours. The graphic applies it
 * when its vertices are rebuilt, which SetVerticesDirty asks for.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Ultraleap.UI
{
    public class UIGradient : MonoBehaviour
    {
        public Color m_color1 = Color.white;
        public Color m_color2 = Color.white;

        public Graphic uiGraphic => GetComponent<Graphic>();
    }
}
