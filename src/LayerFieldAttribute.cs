/*
 * Property attribute with no members; it only marks fields.
 */
using UnityEngine;

namespace Brivatia
{
    public class LayerFieldAttribute : PropertyAttribute
    {

    }
}
