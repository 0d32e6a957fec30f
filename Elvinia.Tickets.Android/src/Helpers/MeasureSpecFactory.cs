/*
 * Reads and builds Android measure specs: the size sits in the low 30 bits, and the mode is added
 * above them.
 */
using Android.Views;

namespace Elvinia.Tickets.Helpers
{
    internal static class MeasureSpecFactory
    {
        public static int GetSize(int measureSpec)
        {
            return measureSpec & 0x3FFFFFFF;
        }
        public static int MakeMeasureSpec(int size, MeasureSpecMode mode)
        {
            return size + (int)mode;
        }
    }
}
