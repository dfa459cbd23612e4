// Stand-in for UnityEditor's property drawing, so that Brivatia's drawers build and run outside
// Unity. It is not Unity: the editor is a host that is not rebuilt. It draws nothing; it records what
// it was asked to draw, and its LayerField returns the layer that the host sets as the person's next
// choice, or without one the layer that it was given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityEditor
{
    [AttributeUsage(AttributeTargets.Class)]
    public class CustomPropertyDrawer : Attribute
    {
        public readonly Type type;
        public CustomPropertyDrawer(Type type) { this.type = type; }
    }

    public abstract class PropertyDrawer
    {
        /// <summary>The attribute on the field being drawn; the editor sets it.</summary>
        public PropertyAttribute attribute { get; set; }

        public virtual void OnGUI(Rect position, SerializedProperty property, GUIContent label)
        {
        }

        public virtual float GetPropertyHeight(SerializedProperty property, GUIContent label) => EditorGUI.singleLineHeight;
    }

    /// <summary>A serialized field of an object, found by name, public or private.</summary>
    public class SerializedProperty
    {
        private readonly object m_Owner;
        private readonly FieldInfo m_Field;

        public SerializedProperty(object owner, string name)
        {
            m_Owner = owner;
            for (Type type = owner.GetType(); type != null && m_Field == null; type = type.BaseType)
            {
                m_Field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (m_Field == null)
            {
                throw new ArgumentException($"{owner.GetType().Name} has no field {name}.");
            }
        }

        public string name => m_Field.Name;
        public object value => m_Field.GetValue(m_Owner);

        public int intValue
        {
            get => (int)m_Field.GetValue(m_Owner);
            set => m_Field.SetValue(m_Owner, value);
        }

        public SerializedProperty FindPropertyRelative(string relativePropertyPath) => new SerializedProperty(value, relativePropertyPath);
    }

    public static class EditorGUI
    {
        public const float singleLineHeight = 18f;

        /// <summary>What the drawers asked to draw, with its children or not.</summary>
        public static readonly List<(SerializedProperty property, bool includeChildren)> drawnProperties = new List<(SerializedProperty, bool)>();

        /// <summary>The layer that the person picks in the next LayerField, or null for no pick.</summary>
        public static int? chosenLayer;

        public static bool PropertyField(Rect position, SerializedProperty property, GUIContent label, bool includeChildren)
        {
            drawnProperties.Add((property, includeChildren));
            return includeChildren;
        }

        /// <summary>One line, and with its children one more line for each item of a list.</summary>
        public static float GetPropertyHeight(SerializedProperty property, GUIContent label, bool includeChildren)
        {
            int lines = 1 + (includeChildren && property.value is ICollection items ? items.Count : 0);
            return lines * singleLineHeight;
        }

        public static int LayerField(Rect position, GUIContent label, int layer)
        {
            int chosen = chosenLayer ?? layer;
            chosenLayer = null;
            return chosen;
        }
    }
}
