/*
 * Marker property attribute that declares no settings of its own.
 */
using UnityEngine;

public class SortingLayerAttribute : PropertyAttribute
{
    public SortingLayerAttribute() 
    {  

    }
}
