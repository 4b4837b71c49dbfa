/*
 * Field-only Unity PropertyAttribute that carries no data; it only tags a field for a property
 * drawer keyed to this type.
 */
using UnityEngine;

namespace MS.UExt
{
    /// <summary>
    /// マスク形式のintにLayerMaskフィールドを表示する<br/>
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field)]
    public class LayerFieldAttribute : PropertyAttribute
    {
        public LayerFieldAttribute()
        {
        }
    }
}
