/*
 * Runs two custom property drawers the way the editor would. DrawerFor finds the drawer class
 * whose CustomPropertyDrawer attribute names the field's attribute type, creates it and hands it
 * that attribute. The tests then call OnGUI and GetPropertyHeight with a SerializedProperty for a
 * field of Inspected. What got drawn is read back from EditorGUI.drawnProperties, and the layer to
 * choose is set beforehand through EditorGUI.chosenLayer.
 */
using System;
using System.Linq;
using System.Reflection;
using Brivatia;
using UnityEditor;
using UnityEngine;
using Xunit;

namespace Brivatia.Tests
{
    public class EditorTests
    {
        private class Inspected
        {
            [DrawInnerList]
            public DefaultValueList<int> values = new DefaultValueList<int> { 4, 5 };

            /// <summary>
            /// listPropertyName points the drawer at the wrapper's items field instead of list, the
            /// name used inside DefaultValueList.
            /// </summary>
            [DrawInnerList(listPropertyName = "items")]
            public Wrapper wrapped = new Wrapper();

            [LayerField]
            public int layer = 1;
        }

        private class Wrapper
        {
            public int[] items = { 7 };
        }

        /// <summary>Does the editor's part: finds the drawer registered for the field's attribute.</summary>
        private static PropertyDrawer DrawerFor(string fieldName)
        {
            var attribute = typeof(Inspected).GetField(fieldName).GetCustomAttribute<PropertyAttribute>();
            Type drawerType = typeof(DrawInnerListAttribute).Assembly.GetTypes()
                .Single(type => type.GetCustomAttribute<CustomPropertyDrawer>()?.type == attribute.GetType());
            var drawer = (PropertyDrawer)Activator.CreateInstance(drawerType);
            drawer.attribute = attribute;
            return drawer;
        }

        [Fact]
        public void DrawInnerListDrawsTheNamedInnerListWithItsChildrenInPlaceOfTheWrapper()
        {
            var inspected = new Inspected();
            var label = new GUIContent("values");

            PropertyDrawer drawer = DrawerFor(nameof(Inspected.values));
            var property = new SerializedProperty(inspected, nameof(Inspected.values));
            drawer.OnGUI(new Rect(0, 0, 100, 100), property, label);
            // The drawer draws the DefaultValueList's inner list named list, children included, in
            // place of the field itself.
            var (drawn, includeChildren) = EditorGUI.drawnProperties.Last();
            Assert.Equal("list", drawn.name);
            Assert.True(includeChildren);
            Assert.Equal(new[] { 4, 5 }, drawn.value as System.Collections.Generic.List<int>);
            // The reported height is that of the inner list, so the space reserved matches what is
            // drawn.
            Assert.Equal(EditorGUI.GetPropertyHeight(drawn, label, true), drawer.GetPropertyHeight(property, label));

            PropertyDrawer otherDrawer = DrawerFor(nameof(Inspected.wrapped));
            otherDrawer.OnGUI(new Rect(0, 0, 100, 100), new SerializedProperty(inspected, nameof(Inspected.wrapped)), label);
            // The wrapper's own items array is drawn, the same object and not a copy.
            Assert.Same(inspected.wrapped.items, EditorGUI.drawnProperties.Last().property.value);
        }

        [Fact]
        public void LayerFieldWritesTheChosenLayerIntoTheIntField()
        {
            var inspected = new Inspected();
            // With 8 as the layer picked in the popup, the drawer writes 8 into the int field,
            // replacing 1.
            EditorGUI.chosenLayer = 8;
            DrawerFor(nameof(Inspected.layer)).OnGUI(new Rect(0, 0, 100, 18), new SerializedProperty(inspected, nameof(Inspected.layer)), new GUIContent("layer"));
            Assert.Equal(8, inspected.layer);
        }
    }
}
