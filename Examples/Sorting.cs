/*
 * Builds a canvas with a sprite under it, then changes the canvas order, turns on the sorter's own
 * override, moves the sprite to a second canvas and disables the sorter. It prints the renderer's
 * sorting layer and order after each step. Each canvas change is followed by
 * UISortingLayerManager.SetCanvasSortingDirty before the print.
 */
using System;
using CynoVik;
using UnityEngine;

namespace Examples
{
    /// <summary>`sorting`: a renderer that follows its canvas's sorting layer and order.</summary>
    static class Sorting
    {
        public static void Run()
        {
            var canvas = new GameObject("Canvas").AddComponent<Canvas>();
            canvas.sortingLayerID = 7;
            canvas.sortingOrder = 10;
            var sprite = new GameObject("Sprite");
            sprite.transform.SetParent(canvas.transform);
            var renderer = sprite.AddComponent<SpriteRenderer>();
            var sorter = sprite.AddComponent<RendererSorterWithCanvas>();
            Print("under Canvas (layer 7, order 10)", renderer);

            canvas.sortingOrder = 20;
            UISortingLayerManager.SetCanvasSortingDirty(canvas);
            Print("canvas order 20, SetCanvasSortingDirty", renderer);

            // The override values are written while the sorter is live, and the canvas is then
            // marked dirty, so the print shows which values the sorter applies on that notice.
            // Override is switched off again afterwards, so the move to OtherCanvas starts from
            // following the canvas.
            Program.SetField(sorter, "_overrideSorting", true);
            Program.SetField(sorter, "_sortingOrder", 3);
            canvas.sortingOrder = 30;
            UISortingLayerManager.SetCanvasSortingDirty(canvas);
            Print("override sorting on, own order 3, canvas order 30", renderer);
            Program.SetField(sorter, "_overrideSorting", false);

            var other = new GameObject("OtherCanvas").AddComponent<Canvas>();
            other.sortingLayerID = 2;
            other.sortingOrder = 50;
            // The sprite is moved under OtherCanvas with no SetCanvasSortingDirty call, so this
            // print shows what the move alone changes.
            sprite.transform.SetParent(other.transform);
            Print("moved under OtherCanvas (layer 2, order 50)", renderer);

            sorter.enabled = false;
            Print("sorter disabled", renderer);
        }

        static void Print(string step, Renderer renderer)
        {
            Console.WriteLine("{0}: renderer layer {1}, order {2}", step, renderer.sortingLayerID, renderer.sortingOrder);
        }
    }
}
