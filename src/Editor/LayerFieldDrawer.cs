using UnityEditor;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// Draws an int field marked with LayerFieldAttribute as a layer selector and writes the chosen
    /// layer back.
    /// </summary>
    [CustomPropertyDrawer(typeof(LayerFieldAttribute))]
    public class LayerFieldDrawer : PropertyDrawer
    {
        public override void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
            property.intValue = EditorGUI.LayerField(position, label, property.intValue);
        }
    }
}
