/*
 * Property attribute holding an inner list field name, "list" by default.
 */
using UnityEngine;

namespace Brivatia
{
    public class DrawInnerListAttribute : PropertyAttribute
    {
        public string listPropertyName = "list";
    }
}
