/*
 * Marker property attribute that declares no settings of its own.
 */
using UnityEngine;

public class ObjectGUIDReferenceAttribute : PropertyAttribute
{
    public ObjectGUIDReferenceAttribute() 
    {  

    }
}
