/*
 * Empty PropertyAttribute used only as a marker; it holds no data.
 */
using UnityEngine;

public sealed class ReadOnlyAttribute : PropertyAttribute
{
    
}
