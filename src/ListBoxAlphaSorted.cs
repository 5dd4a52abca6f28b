using System;
using System.Linq;
using System.Windows.Forms;

namespace DungeonMans
{
    public class ListBoxAlphaSorted : ListBox
    {
        // Mono's list box re-sorts whenever an item is set while Sorted is on, which breaks the swaps
        // below; they run with Sorted off, and turning it back on must not sort again.
        bool bSorting;

        public ListBoxAlphaSorted()
        {
        }

        protected override void Sort()
        {
            if (this.Items.Count <= 1 || bSorting)
            {
                return;
            }
            bSorting = true;
            Sorted = false;
            bool doSort;
            do
            {
                int i = this.Items.Count - 1;
                doSort = false;
                while (i > 0)
                {                    
                    string thisOne = this.Items[i].ToString();
                    string thatOne = this.Items[i - 1].ToString();
                    int compareTo = dmUtilities.CompareStringsAlphabetic(thisOne, thatOne);
                    if (compareTo == -1)
                    {
                        System.Object swapper = this.Items[i];
                        this.Items[i] = this.Items[i - 1];
                        this.Items[i - 1] = swapper;
                        doSort = true;
                    }
                    i--;
                }
            } while (doSort);
            Sorted = true;
            bSorting = false;
        }
    }
}
