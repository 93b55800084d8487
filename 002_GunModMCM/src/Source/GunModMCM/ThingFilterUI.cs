/*
 * Draws a filter's things as checkbox rows and writes each toggle straight back into filter. Rows
 * stack downward from y = 0 through one curY value passed by ref through every call, including the
 * recursion over categories. Its final value, the height of all rows drawn, is returned.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;

namespace TynanPls
{
    // The weapons filter of the menu: a checkbox row for each thing the parent filter allows, ticked where the filter allows it,
    // listed flat or under the category rows of the tree from the root.
    public static class ThingFilterUI
    {
        private const float RowHeight = 24f;

        private const float IndentWidth = 12f;

        public static float DoThingFilterConfigWindow(Rect rect, ref Vector2 scrollPosition, ThingFilter filter, ThingFilter parentFilter, int openMask, bool flat, bool hideSpecialFilters, IEnumerable<ThingDef> forceHiddenDefs, IEnumerable<SpecialThingFilterDef> forceHiddenFilters)
        {
            float curY = 0f;
            if (flat)
            {
                foreach (ThingDef def in parentFilter.AllowedThingDefs)
                {
                    ThingFilterUI.DoThingRow(rect, def, 0f, filter, ref curY);
                }
            }
            else
            {
                ThingFilterUI.DoCategoryChildren(rect, DefDatabase<ThingCategoryDef>.GetNamed("Root"), filter, parentFilter, ref curY);
            }
            return curY;
        }

        private static void DoCategoryChildren(Rect rect, ThingCategoryDef category, ThingFilter filter, ThingFilter parentFilter, ref float curY)
        {
            // A category gets a label row only if some thing anywhere under it is allowed by
            // parentFilter. Each child's whole subtree is drawn before its next sibling.
            foreach (ThingCategoryDef child in category.childCategories.Where(cat => cat.DescendantThingDefs.Any(parentFilter.Allows)))
            {
                Widgets.Label(new Rect(child.treeNode.nestDepth * IndentWidth, curY, rect.width, RowHeight), child.LabelCap);
                curY += RowHeight;
                ThingFilterUI.DoCategoryChildren(rect, child, filter, parentFilter, ref curY);
            }
            foreach (ThingDef def in category.childThingDefs.Where(parentFilter.Allows))
            {
                // Things sit one indent deeper than their category's label: under a depth-1
                // category they start at x = 24.
                ThingFilterUI.DoThingRow(rect, def, (category.treeNode.nestDepth + 1) * IndentWidth, filter, ref curY);
            }
        }

        private static void DoThingRow(Rect rect, ThingDef def, float indent, ThingFilter filter, ref float curY)
        {
            bool allowed = filter.Allows(def);
            // The checkbox flips allowed only when the current event is a click on its row. On any
            // other event, SetAllow just writes back the value it already had.
            Widgets.LabelCheckbox(new Rect(indent, curY, rect.width - indent, RowHeight), def.LabelCap, ref allowed);
            filter.SetAllow(def, allowed);
            curY += RowHeight;
        }
    }
}
