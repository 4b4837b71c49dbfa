/*
 * Property attribute holding list drawing options; by default the title is drawn, and space and
 * element height are zero unless set.
 */
using UnityEngine;

public class BeautifulListAttribute : PropertyAttribute
{
    public BeautifulListAttribute()
    {
        drawTitle = true;
        space = 0;
        elementHeight = 0;
    }

    public float elementHeight { get; set; }
    public bool drawTitle { get; set; }
    public float space { get; set; }
}
