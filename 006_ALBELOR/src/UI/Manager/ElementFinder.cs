/*
 * Nests a [Flags] enum whose six single-bit values can be OR-ed together into one combined
 * condition.
 */
using System;

#nullable enable

namespace ALBELOR.UI.Manager {
    public class ElementFinder {
        [Flags]
        public enum Condition {
            Visible = 1,
            NotVisible = 2,
            Active = 4,
            NotActive = 8,
            Next = 16,
            Prev = 32,
        }
    }

}
