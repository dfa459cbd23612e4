using UnityEditor;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Draws the inner list named by DrawInnerListAttribute.listPropertyName, with its children, in
    /// place of the wrapper object.
    /// </summary>
    [CustomPropertyDrawer(typeof(DrawInnerListAttribute))]
    public class DrawInnerListDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            EditorGUI.PropertyField(position, FindInnerList(property), label, true);
        }

        public override float GetPropertyHeight(SerializedProperty property, GUIContent label)
        {
            return EditorGUI.GetPropertyHeight(FindInnerList(property), label, true);
        }

        private SerializedProperty FindInnerList(SerializedProperty property)
        {
            return property.FindPropertyRelative(((DrawInnerListAttribute)attribute).listPropertyName);
        }
    }
}
